/*
 * Checks that, with the plug-in's patches in, the game's lobby-menu checks treat the lobby menu as
 * a level, while other levels keep the stub behaviour. Each test sets the level with Run, where no
 * argument means the bundle's lobby menu, then reads the field that a patched stub method sets.
 * Every Run adds a RunManager whose Awake replaces RunManager.instance, so the latest call decides
 * the level.
 */
using System.Collections;
using UnityEngine;

// The lobby menu plays as a level; the same methods behave as before in another level.
public class LevelTests : Scene
{
    [Fact]
    public void LobbyMenuChecksAskMenuLevel()
    {
        var run = Run(MainMenu);
        Assert.True(SemiFunc.MenuLevel());
        run.levelCurrent = run.levelLobbyMenu;
        // The stub MenuLevel counts the lobby menu as a menu, so false here means the patched
        // check no longer does.
        Assert.False(SemiFunc.MenuLevel());

        var tumble = Add<PlayerTumble>();
        tumble.gameObject.SendMessage("Start");
        tumble.gameObject.SendMessage("Update");
        // The stub Start and Update each count only outside the lobby menu, so 2 means both now
        // count in it.
        Assert.Equal(2, tumble.levelRuns);
        Assert.True(Add<PlayerHealth>().inLevel);
        var spot = Add<InventorySpot>();
        var wings = Add<ItemUpgradePlayerTumbleWingsLogic>();
        Finish(spot.LateStart());
        Finish(wings.LateStart());
        Assert.True(spot.inLevel && wings.inLevel);

        // ToList forces the transpiler over an empty instruction list, which must not throw and
        // must write its not-found message.
        Assert.Contains("Couldnt find runislobbymenu", Output(() => PhysicalLobby.PhysicalLobby.Transpiler([]).ToList()));
    }

    private static void Finish(IEnumerator routine)
    {
        while (routine.MoveNext()) { }
    }

    [Fact]
    public void SpawnRpcSkipsASpawnedAvatar()
    {
        var spawned = Add<PlayerAvatar>();
        spawned.spawned = true;
        spawned.SpawnRPC(new Vector3(1, 2, 3));
        Assert.Equal(Vector3.zero, spawned.transform.localPosition);

        var fresh = Add<PlayerAvatar>();
        fresh.SpawnRPC(new Vector3(1, 2, 3));
        Assert.True(fresh.spawned);
        Assert.Equal(new Vector3(1, 2, 3), fresh.transform.localPosition);
    }

    [Fact]
    public void FlashlightTreatsTheLobbyMenuAsTheShop()
    {
        // Null makes Run choose the lobby menu, which must light as the shop does.
        Assert.True(ShopLight(null));
        Assert.True(ShopLight(Shop));
        Assert.False(ShopLight(Plain));
    }

    private static bool ShopLight(Level? level)
    {
        Run(level);
        var flashlight = Add<FlashlightController>();
        flashlight.gameObject.SendMessage("Update");
        return flashlight.shopLight;
    }

    [Fact]
    public void CameraOverrideIsDestroyedInTheLobbyMenu()
    {
        Run();
        var camera = Add<CameraNoPlayerTarget>();
        // In the lobby menu the new object ends up destroyed, and the stub Awake body never ran.
        Assert.False(camera.gameObject);
        Assert.False(camera.awoke);

        Run(Plain);
        camera = Add<CameraNoPlayerTarget>();
        Assert.True(camera.gameObject);
        Assert.True(camera.awoke);
    }

    [Fact]
    public void FailedLevelRevivesThePlayerInTheLobbyMenu()
    {
        var run = Run();
        run.allPlayersDead = true;
        PlayerAvatar.instance = Add<PlayerAvatar>();
        PlayerAvatar.instance.isDisabled = true;
        run.gameObject.SendMessage("Update");
        Assert.False(PlayerAvatar.instance.isDisabled);
        Assert.False(run.levelChanged);

        run.levelCurrent = Plain;
        run.gameObject.SendMessage("Update");
        Assert.True(run.levelChanged);
    }

    [Fact]
    public void PlayerHealthIsNotStoredInTheLobbyMenu()
    {
        var stats = Add<StatsManager>();
        Run();
        stats.SetPlayerHealth("player", 50);
        Assert.Empty(stats.playerHealth);

        Run(Plain);
        stats.SetPlayerHealth("player", 50);
        Assert.Equal(50, stats.playerHealth["player"]);
    }
}
