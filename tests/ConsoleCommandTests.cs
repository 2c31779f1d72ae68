/*
 * Runs console commands as text against a headless server and checks the lines each command
 * prints, the log, and the game and network state that results. ConsoleScene.Start builds the
 * server and steps it into Ready; most tests open it in a using block, and Run returns only the
 * lines that one command printed. Tests that start a uLink server disconnect in a finally block.
 * The setter theory restores decay damage and the network log level afterwards because they are
 * static and would carry into later tests. AdminInWorld adds a hosted admin player that owns an
 * inventory, which the groll and spawnb tests need.
 */
using System;
using System.IO;
using System.Linq;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>The headless start-up scene, started (state Ready).</summary>
static class ConsoleScene
{
    /// <summary>
    /// Advances two frames, which moves the fresh server into Ready; the timelock test shows that a
    /// server with no frames run still refuses Ready-only commands.
    /// </summary>
    public static HeadlessServer Start()
    {
        var server = new HeadlessServer();
        server.Frames(2);
        return server;
    }
}

public class ConsoleCommandTests
{
    /// <summary>
    /// Each row checks only the start of a line. VERSION in capitals still matches, the quoted
    /// savepath keeps its space and loses its quotes, kick is refused with no network server, a
    /// non-numeric maxplayers is caught and reported with the exception's text after the prefix,
    /// and a bare posturl prints its usage.
    /// </summary>
    [Theory]
    [InlineData("bogus x", "Unknown command: bogus")]
    [InlineData("VERSION", "Game version: 1.0.0.6")]
    [InlineData("savepath \"C:/My Saves/\"", "Set savepath to C:/My Saves/")]
    [InlineData("kick 7656 \"bad name\"", "Must be executed on the server")]
    [InlineData("maxplayers lots", "Exception executing command: ")]
    [InlineData("posturl", "Error! Expected: posturl <value>")]
    public void DispatcherMatchesCaseInsensitivelyKeepsQuotedArgsAndReportsUnknownAndFailingCommands(string command, string expected)
    {
        using (var server = ConsoleScene.Start())
            Assert.Contains(server.Run(command), l => l.StartsWith(expected));
    }

    [Fact]
    public void HostWithoutMapBundleLogsMissingMapAndForceQuits()
    {
        using (var server = ConsoleScene.Start())
        {
            // Bare host prints the usage line. Host with only a port then looks for a map whose
            // path ends in maps/nullius.win64.map, and no bundle exists there.
            Assert.Contains("Invalid format. Expected: host <port> <map> <loadgame>", server.Run("host"));
            server.Run("host 12871");
            // The 60 frames give Steam initialisation and the map check time to run before the
            // quit and the state are checked.
            server.Frames(60);
            Assert.Contains("Steam GameServer initialized", server.Log);
            Assert.Contains(server.Log, l => l.StartsWith("Map doesn't exist at path ") && l.EndsWith("maps/nullius.win64.map"));
            Assert.True(Application._quitRequested);
            Assert.NotEqual(EGameState.Hosting, server.Game.GameState);
            Assert.False(Network.isServer);
        }
    }

    [Fact]
    public void QuitWithSecondsShutsDownAfterCountdownUnlessCancelled()
    {
        using (var server = ConsoleScene.Start())
        {
            try
            {
                // Starts a network server before the timed quit commands are run.
                Network.InitializeServer(10, 12871);
                server.Run("quit 1");
                server.Frames(10);
                // Cancelling ten frames into a one-second countdown keeps the server running
                // through the next 700 frames.
                server.Run("cancelquit");
                server.Frames(700);
                Assert.False(Application._quitRequested);

                // The first timed quit only schedules a shutdown. The second, shorter one holds
                // off for ten frames and has quit by 700 frames later.
                Assert.Contains(server.Run("quit 400"), l => l.StartsWith("Will Auto Shutdown at "));
                server.Run("quit 1");
                server.Frames(10);
                Assert.False(Application._quitRequested);
                server.Frames(700);
                Assert.True(Application._quitRequested);
            }
            finally { if (Network.isServer) Network.Disconnect(); }
        }
    }

    [Fact]
    public void QuitWithoutSecondsQuitsAtOnce()
    {
        using (var server = ConsoleScene.Start())
        {
            // With no seconds given, the quit is requested within one frame.
            server.Run("quit");
            server.Frames(1);
            Assert.True(Application._quitRequested);
        }
    }

    [Fact]
    public void TimelockIsAcceptedOnlyInReadyStateAndReportsOpenOrClosed()
    {
        // Built without Start, so the first timelock call runs before any frame, while the server
        // is not yet Ready, and is refused.
        using (var server = new HeadlessServer())
        {
            // The hours come from the clock, so the window h to h+2 contains the current hour and
            // reports Open, and the reversed window reports Closed. For example, h=23 gives
            // timelock 23 1 and then timelock 1 23.
            int h = DateTime.Now.Hour;
            Assert.Contains(server.Run($"timelock {h} {(h + 2) % 24}"), l => l.StartsWith("Can't change timelock while server is running"));
            server.Frames(1);
            Assert.Contains("Start can't equal end time", server.Run("timelock 25 30"));
            Assert.Contains("Timelock set, server is currently: Open", server.Run($"timelock {h} {(h + 2) % 24}"));
            Assert.False(server.Game.IsTimelockClosed);
            Assert.Contains("Timelock set, server is currently: Closed", server.Run($"timelock {(h + 2) % 24} {h}"));
            Assert.True(server.Game.IsTimelockClosed);
            // The stored start hour is the one from the most recent call, (h+2)%24.
            Assert.Equal((h + 2) % 24, server.Game.ServerConfig.TimeLockStartHour);
        }
    }

    /// <summary>
    /// Each row gives the command, the line it must print (null means unchecked), a reader and the
    /// stored value. Some inputs are bounded, as the rows show: combatlogtimeout 5000 reads back
    /// 1000, loadbalancerframebudget 10 reads back 50, and deferredspawnframebudget 250 reads back
    /// 100. 0 and 1 become false and true. The key and token lines do not echo the value.
    /// </summary>
    public static TheoryData<string, string, Func<GameManager, object>, object> Setters =>
        new TheoryData<string, string, Func<GameManager, object>, object>
        {
            { "friendlyfire 0", "Set friendlyfire to 0", g => g.ServerConfig.FriendlyFire, false },
            { "startbaselimit 3", "Set startbaselimit to 3", g => g.ServerConfig.MaxStarterBaseDeployments, 3 },
            { "afkkicktime 120", "Set AFK kick time to 120", g => g.ServerConfig.AfkKickTime, 120f },
            { "chatspambudget 90", "Set chatspambudget to 90", g => g.ServerConfig.ChatSpamBudget, 90f },
            { "mapurl http://Maps.Example/M.png", "Set MapURL to http://Maps.Example/M.png", g => g.ServerConfig.MapURL, "http://Maps.Example/M.png" },
            { "bhopfriction 1", "Set bhopfriction to 1", g => g.ServerConfig.BHopFriction, true },
            { "wipeinterval 3600", "Set WipeInterval to 3600", g => g.ServerConfig.WipeInterval, 3600 },
            { "greetingmessage Hello There", "Set Server Greeting Message to Hello There", g => g.ServerConfig.GreetingMessage, "Hello There" },
            { "servername My Server", null, g => g.ServerConfig.GameName, "My Server" },
            { "maxping 250", null, g => g.ServerConfig.MaxPing, 250 },
            { "combatlogtimeout 5000", null, g => g.ServerConfig.CombatLogTimeout, 1000f },
            { "loadbalancerframebudget 10", null, g => g.ServerConfig.FrameBudget, 50f },
            { "deferredspawnframebudget 250", null, g => g.ServerConfig.DeferredSpawnFrameBudget, 100f },
            { "creativemode 1", null, g => g.ServerConfig.CreativeMode, true },
            { "structuredecaydamage 2 8", "Set StructureDecayDamage to 2-8", g => ConstructionManager.StructureDecayDamage, new Vector2(2, 8) },
            { "sendbuffersize 20000", "Set sendbuffersize to 20000", g => Network.config.sendBufferSize, 20000 },
            { "networkloglevel debug", "Network log level set to: DEBUG", g => NetworkLog.minLevel, NetworkLogLevel.Debug },
            { "privatekey AbC123xYz", "Set privatekey", g => g.PrivateServerKey, "AbC123xYz" },
            { "serveraccounttoken 9F3aB7cD", "Set serveraccounttoken", g => g.ServerConfig.ServerAccountToken, "9F3aB7cD" },
        };

    [Theory]
    [MemberData(nameof(Setters))]
    public void SettingCommandsStoreTheValue(string command, string expectedLine, Func<GameManager, object> read, object expected)
    {
        // Snapshots the two static settings before the command runs, so that the finally block can
        // put them back.
        var decay = ConstructionManager.StructureDecayDamage;
        var logLevel = NetworkLog.minLevel;
        try
        {
            using (var server = ConsoleScene.Start())
            {
                var lines = server.Run(command);
                if (expectedLine != null) Assert.Contains(expectedLine, lines);
                // Compares boxed objects, so each expected value must have the property's exact
                // type: 3600 as int, 120f as float.
                Assert.Equal(expected, read(server.Game));
            }
        }
        finally
        {
            ConstructionManager.StructureDecayDamage = decay;
            NetworkLog.minLevel = logLevel;
        }
    }

    [Fact]
    public void SettingCommandsWithoutArgumentPrintTheCurrentValue()
    {
        using (var server = ConsoleScene.Start())
        {
            // Sets known values first so that the bare commands have something definite to print.
            server.Run("maxping 250");
            server.Run("servername My Server");
            Assert.Contains("maxping = 250", server.Run("maxping"));
            Assert.Contains("Server name: My Server", server.Run("servername"));
        }
    }

    [Fact]
    public void HeadlessOnlySettingIsRefusedOnClient()
    {
        using (var server = ConsoleScene.Start())
        {
            // With HeadlessBuild false the server counts as a client for headless-only commands,
            // and the stored value stays unchanged.
            server.Game.HeadlessBuild = false;
            var before = server.Game.ServerConfig.MapURL;
            Assert.Contains("Cannot use command on client!", server.Run("mapurl http://m.example/x"));
            Assert.Equal(before, server.Game.ServerConfig.MapURL);
        }
    }

    [Fact]
    public void NetworkServerOnlyCommandNeedsAServer()
    {
        using (var server = ConsoleScene.Start())
        {
            try
            {
                // Before InitializeServer the command is refused. Afterwards it reaches the queue
                // lookup, and this id is not in the queue.
                Assert.Contains("Must be executed on server", server.Run("jumpqueue 76561198000000001"));
                Network.InitializeServer(10, 12871);
                Assert.Contains("Player not in queue", server.Run("jumpqueue 76561198000000001"));
            }
            finally { if (Network.isServer) Network.Disconnect(); }
        }
    }

    [Theory]
    [InlineData("checkid", "True")]
    [InlineData("unloadassets", "Unloaded assets, current Mono memory allocated: ")]
    public void DiagnosticCommandsPrintTheirReport(string command, string expectedStart)
    {
        using (var server = ConsoleScene.Start())
            Assert.Contains(server.Run(command), l => l.StartsWith(expectedStart));
    }

    [Fact]
    public void DumpLeaksListsBitStreamAndGenericPools()
    {
        using (var server = ConsoleScene.Start())
        {
            // Single, because dumpleaks prints its whole report as one multi-line string.
            var report = server.Run("dumpleaks").Single();
            Assert.Contains("BitStream Counts:", report);
            Assert.Contains("Generic Pools:", report);
            Assert.Contains("PooledIntList : ", report);
        }
    }

    [Fact]
    public void DumpLeaksCountsRefTrackedBehavioursTheServerTicks()
    {
        using (var server = ConsoleScene.Start())
        {
            // Hosting plus one frame lets the server tick; the report then lists
            // NetworkEntityManagerBase with a count of 0.
            server.SetState(EGameState.Hosting);
            server.Frames(1);
            Assert.Contains("\tNetworkEntityManagerBase : 0", server.Run("dumpleaks").Single());
        }
    }

    [Fact]
    public void DumpCmdArgsListsTheProcessArguments()
    {
        using (var server = ConsoleScene.Start())
        {
            // Each argument follows a newline. For example, args game and -batchmode give "Command
            // line arguments:\ngame\n-batchmode".
            var expected = "Command line arguments:" + string.Concat(Environment.GetCommandLineArgs().Select(a => "\n" + a));
            Assert.Contains(expected, server.Run("dumpcmdargs"));
        }
    }

    [Fact]
    public void DeletePreferenceRemovesKeyWithSpacesAndCaseAndDeletePrefsClearsAll()
    {
        using (var server = ConsoleScene.Start())
        {
            ConfigurationManager.SetString("Chat Colour", "red");
            // The key's words are passed unquoted and are found with the space and case kept. The
            // second delete finds nothing.
            Assert.Contains("Deleted key with name 'Chat Colour'", server.Run("deletepreference Chat Colour"));
            Assert.False(ConfigurationManager.HasKey("Chat Colour"));
            Assert.Contains("No key with name 'Chat Colour' found!", server.Run("deletepreference Chat Colour"));

            // A key set just before deleteprefs is gone afterwards, so the command clears every
            // key.
            ConfigurationManager.SetString("GameName", "Kept?");
            Assert.Contains("Deleted all player preferences.", server.Run("deleteprefs"));
            Assert.False(ConfigurationManager.HasKey("GameName"));
        }
    }

    [Fact]
    public void PlayerIdPrintsAndCopiesTheLocalId()
    {
        using (var server = ConsoleScene.Start())
        {
            // The local id here is 0, and the same text ends up on the clipboard.
            Assert.Contains("LocalId: 0(Copied to clipboard)", server.Run("playerid"));
            Assert.Equal("0", TextEditor.Clipboard);
        }
    }

    [Fact]
    public void RuntimeExecFileRunsOnlyWhileHostingThenIsDeleted()
    {
        // Two commands separated by a semicolon, which run together once the file is picked up.
        File.WriteAllText("runtimeexec.cfg", "maxping 300;friendlyfire 0");
        try
        {
            using (var server = ConsoleScene.Start())
            {
                // In Ready the file is left alone, and friendlyfire keeps its default of true.
                server.Frames(220);
                Assert.True(File.Exists("runtimeexec.cfg"));
                Assert.True(server.Game.ServerConfig.FriendlyFire);

                // Once Hosting, the file is executed and then deleted within 220 frames, and both
                // settings take effect.
                server.SetState(EGameState.Hosting);
                server.Frames(220);
                Assert.False(File.Exists("runtimeexec.cfg"));
                Assert.Equal(300, server.Game.ServerConfig.MaxPing);
                Assert.False(server.Game.ServerConfig.FriendlyFire);
            }
        }
        finally { File.Delete("runtimeexec.cfg"); }
    }

    /// <summary>
    /// Hosting, with this process's own player an admin in the world and the state the give and spawn commands ask for:
    /// their requests reach the server's handlers through the scene's network view.
    /// </summary>
    static Inventory AdminInWorld(ItemWorld world)
    {
        var storage = world.Storage(10);
        // The cache lets the session point at the storage object, so the storage also serves as
        // the player's world entity.
        storage.gameObject.AddComponent<EntityReferenceCache>();
        world.Host(storage);
        // Keys the admin session by NetworkPlayer.server, the id under which this process's own
        // requests arrive.
        world.Server.Game._playerSessions[NetworkPlayer.server] = new PlayerSession { Player = NetworkPlayer.server, IsAdmin = true, WorldPlayerEntity = storage.GetComponent<EntityReferenceCache>() };
        world.Server.SetState(EGameState.ClientPlaying);
        return storage;
    }

    [Fact]
    public void GrollFindsLootTreeByName()
    {
        using (var world = new ItemWorld())
        {
            // The tree drops one stack of 7 rope. It is registered under the name Crate, so
            // lower-case groll crate finds it and groll barrel does not.
            var tree = WorldTests.Tree(1, true, WorldTests.Drop(world.Rope, 7, 7));
            tree.name = "Crate";
            RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "crate-guid", Name = "Crate", Object = tree, Type = tree.GetType() });
            WorldTests.Calculator(world.Server);
            var admin = AdminInWorld(world);
            Assert.Contains("No config found", world.Server.Run("groll barrel"));
            world.Server.Run("groll crate");
            // The rolled loot arrives as a single stack of 7 in the admin's storage.
            Assert.Equal(new[] { 7 }, ItemWorld.Stacks(admin));
        }
    }

    [Fact]
    public void SpawnbTakesLevelAndSeedAsOptionalArguments()
    {
        using (var world = new ItemWorld())
        {
            WorldTests.RegisteredBuilder("Crate", "CratePrefab").name = "Crate";
            AdminInWorld(world);
            // Pools are initialised after the builder is registered, so the builder's prefab is
            // part of them.
            NetworkObjectPool.Instance.InitializePools(true);
            // The third argument is the level and the optional fourth is the seed. The call with x
            // as its level prints Incorrect format and spawns nothing, which leaves two objects at
            // levels 5 and 6.
            world.Server.Run("spawnb crate 0 5");
            world.Server.Run("spawnb crate 0 6 9");
            Assert.Contains(world.Server.Run("spawnb crate 0 x"), l => l.StartsWith("Incorrect format"));
            var spawned = UnityEngine.Object.FindObjectsOfType<SpawnObject>().OrderBy(s => s.SpawnedLevel).ToArray();
            Assert.Equal(new[] { 5, 6 }, spawned.Select(s => (int)s.SpawnedLevel));
            Assert.Equal(9, spawned[1].SpawnedSeed);
        }
    }

    [Fact]
    public void QueryViewLabelsEachValue()
    {
        using (var server = ConsoleScene.Start())
        {
            // queryview needs a running network server. The report for view 1 is one multi-line
            // string beginning with Name.
            Network.InitializeServer(10, 12871);
            try
            {
                var report = server.Run("queryview 1").First(l => l.StartsWith("Name: "));
                // View 1 is manually managed, in group 0, and owned by the server.
                Assert.Contains("\nManually Managed: true\nGroupID: 0\nOwner: server\n", report);
            }
            finally { Network.Disconnect(); }
        }
    }
}
