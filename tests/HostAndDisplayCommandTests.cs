/*
 * Drives console commands through test fixtures and checks their printed replies and side effects:
 * counting and destroying pooled networked objects by name, changing level, and listing, setting
 * and dumping screen resolution and display. Each test builds its own lobby or console scene in a
 * using block, so teardown runs even when an assertion fails. Tests that touch disk or player
 * preferences undo those changes in finally blocks.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Console commands on a hosting server and on a client's display: bulk object operations, changing
/// level, resolution and display.
/// </summary>
public class HostAndDisplayCommandTests
{
    /// <summary>
    /// Spawns at the origin through the network manager, so a pooled config is served from the
    /// server pool that InitializePools set up.
    /// </summary>
    static GameObject Spawn(NetworkInstantiateConfig config) =>
        HNetworkManager.Instance.NetInstantiate(config, Vector3.zero, Quaternion.identity);

    [Fact]
    public void CountAndDestroyAllFindNetworkedObjectsByPartOfTheirNameWhileHosting()
    {
        using (var lobby = new Lobby(steam: false))
        {
            // Pooled network prefabs, as the level's spawners use them.
            var crate = WorldTests.NetworkPrefab<BoxCollider>("Crate").GetComponent<NetworkInstantiateConfig>();
            var barrel = WorldTests.NetworkPrefab<BoxCollider>("Barrel").GetComponent<NetworkInstantiateConfig>();
            (crate.PoolServer, barrel.PoolServer) = (true, true);
            NetworkObjectPool.Instance.InitializePools(true);
            var crates = new[] { Spawn(crate), Spawn(crate) };
            var kept = Spawn(barrel);
            // Before MarkHosting both commands are refused, and the objects must survive that
            // refusal for the later counts to hold.
            Assert.Contains("Must be executed on the server", lobby.Server.Run("count crate"));
            Assert.Contains("Must be executed on the server", lobby.Server.Run("destroyall crate"));
            lobby.MarkHosting();

            // Name matching ignores case: "CRATE" finds the two objects spawned from the "Crate"
            // prefab, and the barrel is not counted.
            Assert.Contains("Found 2 objects", lobby.Server.Run("count CRATE"));
            Assert.Contains("Destroyed 2 objects", lobby.Server.Run("destroyall crate"));
            // Destroyed pooled objects are deactivated and their view ids released rather than
            // removed, so the references kept in crates can still be inspected.
            Assert.All(crates, c => Assert.True(!c.activeSelf && c.GetComponent<HNetworkView>().viewID.isUnassigned));
            Assert.True(kept.activeSelf);
            Assert.Contains("Found 0 objects", lobby.Server.Run("count crate"));
            Assert.Contains("Found 1 objects", lobby.Server.Run("count barrel"));
        }
    }

    [Fact]
    public void ChangeLevelWritesTheAutosaveTellsClientsToReconnectAndHostsTheNewMap()
    {
        // The trailing slash matters because file paths are built by plain concatenation, as in
        // dir + "autosave_oldmap.hwb".
        var dir = Path.Combine(Path.GetTempPath(), "changelevel_" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir);
        try
        {
            using (var lobby = new Lobby(true, "savepath " + dir))
            {
                lobby.Game.ServerConfig.Map = "oldmap";
                lobby.MarkHosting();
                var player = lobby.Admitted();
                // What reaches the player: its frames stay with the test after the player is disconnected.
                var sent = uLink.Network.GetPeer(player.id).sent;

                // changelevel first saves the current map as autosave_<map>.hwb, here
                // autosave_oldmap.hwb, then sends one force-reconnect RPC to the player.
                lobby.Server.Run("changelevel newmap");
                Assert.True(File.Exists(dir + "autosave_oldmap.hwb"));
                Assert.Single(Peer.Sent(sent, lobby.Game, "RPCForceReconnect"));
                // The frames give the disconnect and the attempt to host newmap time to run; the
                // map file is missing, so the server logs the path it tried and requests a quit.
                lobby.Server.Frames(100);
                Assert.False(player.isConnected);
                Assert.Contains(lobby.Server.Log, l => l.StartsWith("Map doesn't exist at path ") && l.EndsWith("maps/newmap.win64.map"));
                Assert.True(Application._quitRequested);
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void ResolutionCommandsListSetAndDumpTheScreenAndSetDisplayStoresTheMonitor()
    {
        try
        {
            using (var server = ConsoleScene.Start())
            {
                // The client's options and console window, set up at its start.
                Singleton<OptionsManager>.Instance.Mixer = new UnityEngine.Audio.AudioMixer();
                Site.Inactive("Console", go => go.AddComponent<ConsoleUIManager>().Wrapper = new GameObject("Wrapper", typeof(RectTransform)));
                server.Frames(3);

                // reslist numbers the compatible resolutions from 0, and setres takes that index
                // plus a fullscreen flag, so "setres 0 false" picks 1280x800 in a window.
                Assert.Contains("2 compatible resolutions found for screen\n0: 1280x800 60hz\n1: 1920x1080 60hz", server.Run("reslist"));
                server.Run("setres 0 false");
                server.Frames(2);
                Assert.Equal((1280, 800, false), (Screen.width, Screen.height, Screen.fullScreen));
                Assert.Contains("Current Resolution: 1280x800 60hz Full:False", server.Run("dumpres"));

                // setdisplay takes the display index; after the switch the screen reports
                // 1920x1080.
                server.Run("setdisplay 1");
                server.Frames(3);
                Assert.Contains("display index: 1", server.Run("dumpdisplay"));
                Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            }
        }
        finally
        {
            // Restores the screen and removes the preference keys written by the options and
            // display commands, so later tests start from the same state.
            Screen.SetResolution(1920, 1080, false);
            PlayerPrefs.DeleteKey("HWConfig");
            PlayerPrefs.DeleteKey("UnitySelectMonitor");
        }
    }
}
