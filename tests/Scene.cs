// What the tests share: the plug-in, loaded once as the example loads it, and the game in a level.
// Each test builds its own objects; Dispose clears the static state that a test set.
using HarmonyLib;
using PhysicalLobby;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Scene : IDisposable
{
    public static readonly PhysicalLobby.PhysicalLobby Plugin;
    public static readonly string LoadLog;
    protected static readonly Level MainMenu = new(), Shop = new(), Plain = new();

    static Scene()
    {
        var manager = new GameObject("BepInEx_Manager");
        LoadLog = Output(() => manager.AddComponent<PhysicalLobby.PhysicalLobby>());
        Plugin = manager.GetComponent<PhysicalLobby.PhysicalLobby>();
    }

    // The game's RunManager, woken, in the given level; the lobby menu (the bundle's) by default.
    protected static RunManager Run(Level? level = null)
    {
        var run = Add<RunManager>();
        run.levelMainMenu = MainMenu;
        run.levelShop = Shop;
        run.levelCurrent = level ?? run.levelLobbyMenu;
        return run;
    }

    protected static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    protected static string Output(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    protected static int Patches() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
        .Sum(info => info.Prefixes.Count + info.Postfixes.Count + info.Transpilers.Count);

    public void Dispose()
    {
        PhysicalLobbyState.Instance = null;
        MenuManager.instance = null;
        PlayerAvatar.instance = null;
        SemiFunc.textInputActive = false;
        Input.keysDown.Clear();
    }
}
