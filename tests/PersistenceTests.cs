/*
 * Tests saving and loading server state. This covers the length-prefixed compressor, save files
 * written by saveserver on a background thread and read back with loadserver, and the synchronous
 * save taken on level change. It also covers saved world objects with inventories, structures and
 * entity stats, autosave and wipe scheduling, backups, server settings sent to clients, and option
 * persistence. Tests that write saves create a unique temporary directory with TempSaveDir and
 * delete it in finally; those using the working directory remove what they made. WaitForFile
 * bridges the save thread and the main thread by running frames until the completion line is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HurtworldSerialization;
using Steamworks;
using UnityEngine;
using Xunit;

public class PersistenceTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(7)]
    [InlineData(100000)]
    public void CompressorRoundTripKeepsBytesBehindLengthPrefix(int size)
    {
        var data = new byte[size];
        // Seeding with the size makes the contents repeatable for each case, including the empty
        // array.
        new System.Random(size).NextBytes(data);
        var packed = Compressor.Compress(data);
        // The first four bytes hold the uncompressed length, read with BitConverter in the
        // machine's byte order; sizes 0, 7 and 100000 all come back unchanged.
        Assert.Equal(size, BitConverter.ToInt32(packed, 0));
        Assert.Equal(data, Compressor.Decompress(packed));
        // Half of the packed data must fail to decompress; the check is skipped for size 0.
        if (size > 0) Assert.ThrowsAny<Exception>(() => Compressor.Decompress(packed.Take(packed.Length / 2).ToArray()));
    }

    static string TempSaveDir()
    {
        // The trailing slash lets callers append file names directly.
        var dir = Path.Combine(Path.GetTempPath(), "savetest_" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs frames until the save thread has written the file (it polls every 500 ms).</summary>
    static bool WaitForFile(HeadlessServer server, string path)
    {
        // The save thread reports back to the main thread once the file is fully written.
        for (int i = 0; i < 50 && !server.Log.Contains("Writing to disk completed from background thread"); i++) { server.Frames(); Thread.Sleep(100); }
        // One more frame after the completion line is logged lets the main thread handle the
        // report; after at most 50 tries of 100 ms, about five seconds, the file check runs and is
        // false if nothing was written.
        server.Frames();
        return File.Exists(path);
    }

    [Fact]
    public void SaveServerWritesSaveIntoSavePathAndLoadServerRestoresPlayers()
    {
        var dir = TempSaveDir();
        try
        {
            using (var server = new HeadlessServer())
            {
                server.Frames(2);
                Assert.Contains("Set savepath to " + dir, server.Run("savepath " + dir));
                // Until the state is set to hosting, saveserver is refused.
                Assert.Contains("Must be executed on the server", server.Run("saveserver world1"));
                var id = new CSteamID(76561198000000001UL);
                // One identity with a name, starter base count, state bytes and mesh setup, each
                // compared after the load.
                server.Game.GetIdentifierMap()[id] = new PlayerIdentity { SteamId = id, Name = "Alice", StarterBaseCount = 2, PlayerStateByes = new byte[] { 1, 2, 3 }, Customisation = new PlayerMeshSetup { BaseMeshIndex = 2, HairIndex = 4, BeardIndex = 1 } };
                server.SetState(EGameState.Hosting);

                // The file name is the save path followed by the given name and .hwb.
                Assert.Contains("Starting game save to file " + dir + "world1.hwb", server.Run("saveserver world1"));
                Assert.True(WaitForFile(server, dir + "world1.hwb"));
                Assert.Contains("Writing to disk completed from background thread", server.Log);

                // Clearing the map first means that the identity found after loadserver can only
                // come from the file.
                server.Game.GetIdentifierMap().Clear();
                var lines = server.Run("loadserver world1");
                Assert.Contains("Saved with version 1.0.0.6", lines);
                // The load reports its counts: one player and no items or constructions.
                Assert.Contains(lines, l => l.StartsWith("World Load Complete: 1 Players, 0 Items, 0 Constructions."));
                var loaded = server.Game.GetIdentity(id.m_SteamID);
                Assert.Equal("Alice", loaded.Name);
                Assert.Equal(2, loaded.StarterBaseCount);
                Assert.Equal(new byte[] { 1, 2, 3 }, loaded.PlayerStateByes);
                Assert.Equal(new PlayerMeshSetup { BaseMeshIndex = 2, HairIndex = 4, BeardIndex = 1 }, loaded.Customisation);
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void SaveAfterASynchronousSaveIsWritten()
    {
        var dir = TempSaveDir();
        try
        {
            using (var server = new HeadlessServer())
            {
                server.Frames(2);
                server.Run("savepath " + dir);
                server.SetState(EGameState.Hosting);
                // The level change's save: its first step writes the file at once.
                GameSerializer.Instance.SaveServer("autosave_testmap", false).MoveNext();
                Assert.True(File.Exists(dir + "autosave_testmap.hwb"));

                // A background save must still start and finish after the synchronous one.
                Assert.Contains("Starting game save to file " + dir + "world2.hwb", server.Run("saveserver world2"));
                Assert.True(WaitForFile(server, dir + "world2.hwb"));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void SavedWorldObjectComesBackFromLoadWithItsInventory()
    {
        var dir = TempSaveDir();
        try
        {
            using (var world = new ItemWorld())
            {
                world.Server.Run("savepath " + dir);
                // A saveable network prefab as the asset database holds it: a box with a storage.
                var prefab = new GameObject("Box");
                // The prefab is inactive, so its components stay dormant, and instances copy that
                // state.
                prefab.SetActive(false);
                prefab.AddComponent<HNetworkView>();
                var config = prefab.AddComponent<NetworkInstantiateConfig>();
                prefab.AddComponent<GameObjectSerializer>();
                prefab.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
                NetworkObjectPool.Instance.NetworkPrefabObjects.Add(config);
                NetworkObjectPool.Instance.InitializePools(true);
                // Registered by guid so the save can name the prefab and the load can spawn it
                // again.
                RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "box-guid", Name = "Box", Object = prefab, Type = typeof(GameObject) });
                // Host with no storages only starts the uLink server.
                world.Host();
                world.Server.SetState(EGameState.Hosting);
                // Instances copy the inactive prefab; the level would hold them active.
                var box = HNetworkManager.Instance.NetInstantiate(config, new Vector3(1, 2, 3), Quaternion.identity);
                box.SetActive(true);
                var storage = box.GetComponent<Inventory>();
                storage.SetCapacity(6);
                world.Stack(storage, 4, 17);

                world.Server.Run("saveserver w");
                Assert.True(WaitForFile(world.Server, dir + "w.hwb"));
                // The box is destroyed and the items reset, so whatever loadserver brings back
                // comes from the save.
                HNetworkManager.Instance.NetDestroy(box.GetComponent<HNetworkView>());
                world.Server.Frames();
                GlobalItemManager.Instance.Reset();

                Assert.Contains(world.Server.Run("loadserver w"), l => l.StartsWith("World Load Complete: 0 Players, 1 Items, 0 Constructions."));
                // The search includes inactive objects and excludes the prefab, leaving exactly
                // the loaded box.
                var loaded = UnityEngine.Object.FindObjectsOfType<Inventory>(true).Single(i => i.gameObject != prefab);
                Assert.Equal(new Vector3(1, 2, 3), loaded.transform.position);
                Assert.Equal(6, loaded.Capacity);
                Assert.Equal((world.Rope, 17), (loaded.GetSlot(4).Generator, loaded.GetSlot(4).StackSize));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void StructureLoadedFromItsSaveKeepsTheLastModifiedTimeThatTimesItsDecay()
    {
        using (var site = new Site())
        {
            // The level load start, which lays out the construction manager's attachment point tables.
            site.Lobby.Game.OnLevelLoadStart();
            // A wall as the attachment registry holds it, and the cell manager its saved piece loads into.
            var wall = Site.RegisteredPiece("Wall", null, new AttachmentPoint { TypeKey = "RemovalPoint", Rotation = Quaternion.identity });
            var position = new Vector3(100, 5, 100);
            var cell = Site.Inactive("Cell", g => g.AddComponent<StructureManagerServer>()).GetComponent<StructureManagerServer>();
            ConstructionManager.Instance.RegisterStructureManager(ConstructionUtilities.GetOwnershipCell(position), cell);
            // The structure as the save holds it: one undamaged wall, last changed a day ago.
            var saved = new StructureSerializationContainer { AttachmentCount = 1, LastModified = DateTimeX.ToUtcInt(DateTime.UtcNow) - 86400 };
            saved.Attachments.Add(new StructureAttachment { Identifier = wall.Identifier, Type = wall.LocalAttachmentPointType, Position = new Vector3Serializer().Fill(position),
                Rotation = new QuaternionSerializer().Fill(Quaternion.identity), Properties = new AttachmentProperties { IsDefault = true } });
            // Read as loadserver reads it: nothing sent while loading, batch mode left once all is read.
            GameSerializer.Instance.IsLoading = true;
            StructureManagerServer.ReadSerializationContainer(saved, new Version(1, 0));
            cell.EndBatchMode();
            GameSerializer.Instance.IsLoading = false;
            // The single attachment gives one deployment, and its last modified time is kept as
            // saved instead of being set to the load time.
            Assert.Single(cell.DeploymentData);
            Assert.Equal(saved.LastModified, cell.GetLastModified());
        }
    }

    [Fact]
    public void PlayerStatsLoadBackFromTheirSaveAndTheOwnerStillGetsTheEffect()
    {
        using (var server = new HeadlessServer())
        {
            // A player's stats: health and a bleed as the asset database holds them, and a stat whose
            // key it does not hold, which the save leaves out.
            var health = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            var bleeding = ScriptableObject.CreateInstance<AppliedEntityBinaryEffect>();
            RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "health-guid", Name = "Health", Object = health, Type = typeof(EntityFluidEffectKey) });
            RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "bleeding-guid", Name = "Bleeding", Object = bleeding, Type = typeof(AppliedEntityBinaryEffect) });
            var unlisted = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            // Each call builds a fresh entity with two fluid stats ranging 0..100 and starting at
            // 100, one keyed by the unregistered key and one by health.
            EntityStats Stats() => CombatTests.Entity(new[] { unlisted, health }
                .Select(key => new StandardEntityFluidEffect(100f, 0f) { MinValue = 0f, MaxValue = 100f, EffectKey = key }).ToArray());
            var saved = Stats();
            saved.GetFluidEffect(health).SetValue(40f);
            saved.AddBinaryEffect(bleeding, 30f);

            var stream = new uLink.BitStream(false);
            saved.WriteSaveData(stream);
            var loaded = Stats();
            // The reader gets a new stream over the written bytes, starting at the beginning.
            loaded.ReadSaveDataServer(new uLink.BitStream(stream._data, false));
            Assert.Equal(40f, loaded.GetFluidEffect(health).GetValue());
            // The bleed comes back with the 30 given to AddBinaryEffect as its expire time.
            Assert.Equal(30f, loaded.GetBinaryEffectInstance(bleeding)?.ExpireTime);
            // The save does not take the new bleed out of the owner's next update.
            Assert.True(saved.GetBinaryEffectInstance(bleeding).NeedsOwnerUpdate);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AutosaveWritesMapSaveOnlyWhenEnabled(bool enabled)
    {
        var dir = TempSaveDir();
        try
        {
            using (var server = new HeadlessServer())
            {
                server.Frames(2);
                server.Run("savepath " + dir);
                server.Run("autosaveenabled " + (enabled ? "1" : "0"));
                server.Game.ServerConfig.Map = "testmap";
                server.SetState(EGameState.Hosting);
                // Unity clamps Time.deltaTime to maximumDeltaTime; raising it to 600 lets the
                // single 501-second frame count in full toward the autosave timer.
                Time.maximumDeltaTime = 600f;
                EngineLoop.RunFrame(501f);
                // When autosave is disabled no file appears, and WaitForFile returns false after
                // its timeout.
                Assert.Equal(enabled, WaitForFile(server, dir + "autosave_testmap.hwb"));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void LoadingSaveFromIncompatibleVersionMovesItToWipeBackupsAndQuits()
    {
        var dir = TempSaveDir();
        // WipeBackups sits beside the data folder, outside the temporary save directory, so it is
        // deleted separately.
        var wipeDir = Path.GetFullPath(Path.Combine(Application.dataPath, "..", "WipeBackups"));
        try
        {
            using (var server = new HeadlessServer())
            {
                server.Frames(2);
                server.Run("savepath " + dir);
                var stream = new uLink.BitStream(false);
                // A stream holding only an old version number, compressed like a real save.
                stream.Write(new Version(0, 9, 0, 0));
                File.WriteAllBytes(dir + "old.hwb", Compressor.Compress(stream));
                server.SetState(EGameState.Hosting);

                var lines = server.Run("loadserver old");
                // The file is moved out of the save path into WipeBackups with a _wipeBackup
                // suffix, and the server asks to quit.
                Assert.Contains("The server has been wiped. Your old saves are now in /WipeBackups/", lines);
                Assert.False(File.Exists(dir + "old.hwb"));
                Assert.Single(Directory.GetFiles(wipeDir, "*_wipeBackup.hwb"));
                Assert.True(Application._quitRequested);
            }
        }
        finally
        {
            Directory.Delete(dir, true);
            if (Directory.Exists(wipeDir)) Directory.Delete(wipeDir, true);
        }
    }

    [Fact]
    public void OverdueWipeScheduleShutsDownHostingServer()
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(2);
            server.Run("wipeinterval 3600");
            server.Run("autowipe 1");
            // setlastwipe takes hour, day, month and year; a last wipe long past with a
            // 3600-second interval is overdue, so the first hosting frame shuts the server down.
            server.Run("setlastwipe 0 1 1 2020");
            server.SetState(EGameState.Hosting);
            server.Frames();
            Assert.Contains("Shutting down due to scheduled wipe.", server.Log);
        }
    }

    [Theory]
    [InlineData(true, "setlastwipe 13 15 6 2021", 1623762000)]
    [InlineData(true, "setlastwipe 0 31 2 2020", -1)]
    [InlineData(false, "setlastwipe 0 1 1 2020", -1)]
    public void SetLastWipeStoresUtcStampOnlyOnHeadlessServerWithValidDate(bool headless, string command, int expected)
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(2);
            // Whether the build counts as headless decides if setlastwipe is accepted.
            server.Game.HeadlessBuild = headless;
            var lines = server.Run(command);
            // The stamp is UTC seconds since the Unix epoch, and the first row's arguments give
            // 1623762000; a thirty-first day of the second month is refused with the UTC hint, a
            // non-headless build refuses the command, and in both cases the stamp stays -1.
            Assert.Equal(expected, GameSerializer.Instance.CurrentSaveCreationTimestamp);
            if (expected < 0) Assert.Contains(lines, l => l.StartsWith(headless ? "Expected in UTC" : "setlastwipe can only be changed on server!"));
        }
    }

    [Fact]
    public void BackupCopiesSaveIntoAutosaveBackupsWithStamp()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                // A missing save only logs a message; the paths are relative to the working
                // directory, so the finally block removes what was created there.
                SerializationUtilities.Backup("bk_missing");
                Assert.Contains("Couldnt find data save", server.Log);
                File.WriteAllBytes("bk_test.hwb", new byte[] { 9, 8, 7 });
                SerializationUtilities.Backup("bk_test");
                // The copy's name adds a stamp after bk_test_, its bytes match the original, and
                // the original stays in place.
                var copy = Assert.Single(Directory.GetFiles("AutosaveBackups", "bk_test_*.hwb"));
                Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(copy));
                Assert.True(File.Exists("bk_test.hwb"));
            }
            finally
            {
                File.Delete("bk_test.hwb");
                if (Directory.Exists("AutosaveBackups")) Directory.Delete("AutosaveBackups", true);
            }
        }
    }

    [Fact]
    public void ClientTakesServerSettingsOnlyFromServer()
    {
        using (var server = new HeadlessServer())
        {
            var sent = new ServerConfig { BHopFriction = true, MapEnabled = false, MapURL = "http://maps.example/m.png", ItemPingEnabled = false };
            var stream = new uLink.BitStream(false);
            sent.WriteToStreamForClient(stream);
            var client = server.Game.ServerConfig;
            // The scene's view takes its fixed id once connected.
            server.Game.GetComponent<AssignManualView>().Setup();

            // A settings message from client player 3 is ignored, so MapEnabled keeps its value.
            Peer.Send(new uLink.NetworkPlayer(3), server.Game, "ReadServerConfig", stream);
            Assert.True(client.MapEnabled);

            // The same stream sent from the server is applied, and all four fields now match what
            // was written.
            Peer.Send(uLink.NetworkPlayer.server, server.Game, "ReadServerConfig", stream);
            Assert.Equal((true, false, "http://maps.example/m.png", false), (client.BHopFriction, client.MapEnabled, client.MapURL, client.ItemPingEnabled));
        }
    }

    [Fact]
    public void OptionsPersistAcrossRunsThroughPlayerPrefs()
    {
        try
        {
            using (var server = new HeadlessServer())
            {
                var options = Singleton<OptionsManager>.Instance;
                options.Mixer = new UnityEngine.Audio.AudioMixer();
                var config = options.CurrentOptions;
                config.MasterVolume = 37f;
                config.EnableChatSounds = !config.EnableChatSounds;
                // SetNewConfiguration stores the options; resetting the prefs cache and the engine
                // loop makes the next OptionsManager read them back as a new run would.
                options.SetNewConfiguration(config);
                PlayerPrefs.ResetCache();
                EngineLoop.Reset();

                var reloaded = Singleton<OptionsManager>.Instance.CurrentOptions;
                Assert.Equal(37f, reloaded.MasterVolume);
                Assert.Equal(config.EnableChatSounds, reloaded.EnableChatSounds);
            }
        }
        finally
        {
            // Removes the keys the options and display settings write, so later runs start without
            // them.
            PlayerPrefs.DeleteKey("HWConfig");
            PlayerPrefs.DeleteKey("UnitySelectMonitor");
        }
    }
}
