/*
 * Checks the plug-in's loading: the log line, the level it builds from the bundle, the patch
 * count, and a failed load from a copy. The shared plug-in loads once in Scene, so its 19 patches
 * are the count every test expects.
 */
using System.Runtime.Loader;
using UnityEngine;

public class PluginTests : Scene
{
    [Fact]
    public void AwakeLoadsTheLobbyAndPatches()
    {
        Assert.Contains("PhysicalLobby v1.0.1 has loaded in", LoadLog);
        var startRoom = Assert.Single(Plugin.levelFile!.StartRooms);
        Assert.Equal("lobby", startRoom.resourcePath);
        Assert.Same(Plugin.loadedBundle, startRoom.bundle);
        Assert.Equal(19, Patches());
    }

    // A copy of the plug-in in a folder of its own, as BepInEx would load it from there.
    [Theory]
    [InlineData(null, "AssetBundle not found! please reinstall the mod.")]
    [InlineData("assets/physicallobby/other.prefab", "Object reference not set")]
    public void LoadErrorIsLoggedAndNothingPatched(string? bundle, string error)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var plugin = Path.Join(folder, "PhysicalLobby.dll");
        File.Copy(typeof(PhysicalLobby.PhysicalLobby).Assembly.Location, plugin);
        if (bundle != null)
            File.WriteAllText(Path.Join(folder, "Physical Lobby"), bundle);
        // A load context of its own lets the copy load beside the shared plug-in, with its
        // Location in the temp folder that holds the test's bundle file.
        var copy = new AssemblyLoadContext(folder).LoadFromAssemblyPath(plugin);

        var log = Output(() => new GameObject().AddComponent(copy.GetType("PhysicalLobby.PhysicalLobby")!));

        Assert.Contains(error, log);
        Assert.DoesNotContain("has loaded", log);
        Assert.Equal(19, Patches());
        Directory.Delete(folder, true);
    }

    [Fact]
    public void LobbyMenuLevelIsTheBundles() => Assert.Same(Plugin.levelFile, Run().levelLobbyMenu);
}
