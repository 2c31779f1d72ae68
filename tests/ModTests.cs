/*
 * Exercises server mod handling and the game mode chosen for a level on a headless server. The
 * loadmod command queues workshop ids. LoadDependencies runs the dependency loader against a
 * temporary default mod list and returns the manager. That manager's written mod list is then
 * checked by SaveDependenciesLoaded against the mods and builds loaded at read time. A manifest
 * record with a replacement target redirects a base asset, and a level root's game mode
 * configuration decides which game mode component the game manager uses.
 */
using System.IO;
using Modding;
using UnityEngine;
using Xunit;

/// <summary>Server mods, the mod list sent to clients and checked against saves, and the level's game mode.</summary>
public class ModTests
{
    [Fact]
    public void LoadmodQueuesEachWorkshopIdWhileReadyAndStopsAtABadOne()
    {
        using (var server = new HeadlessServer())
        {
            // Two frames let the server reach the state where loadmod accepts ids.
            server.Frames(2);
            // Arguments are read left to right: 123 and 456 are queued, and the non-numeric x
            // prints the usage message and stops the loop, so 789 is never read.
            var lines = server.Run("loadmod 123 456 x 789");
            Assert.Contains("Added mod: 123", lines);
            Assert.Contains("Added mod: 456", lines);
            Assert.Contains("Invalid format, you must enter loadmod <workshopID>", lines);
            Assert.DoesNotContain("Added mod: 789", lines);
            Assert.True(ModManagerServer.Instance.IsLoading());
        }
    }

    /// <summary>
    /// The mods loaded as hosting loads them: the shared environment, the default mods listed beside the shared bundles,
    /// then the queued workshop mods. No bundle or download is found here, so each load fails; the manager keeps each mod.
    /// </summary>
    static ModManagerServer LoadDependencies(HeadlessServer server, string defaultMods, params WorkshopModContainer[] workshopMods)
    {
        server.Frames(2);
        // The file must exist before the coroutine starts, because the loader reads it as it runs;
        // it is removed only after the frames that let the coroutine finish.
        Directory.CreateDirectory("shared_bundles");
        File.WriteAllText("shared_bundles/defaultdependencies", defaultMods);
        var manager = ModManagerServer.Instance;
        foreach (var mod in workshopMods) manager.AddWorkshopMod(mod);
        manager.StartCoroutine(manager.LoadDependancies());
        server.Frames(5);
        Directory.Delete("shared_bundles", true);
        return manager;
    }

    [Theory]
    [InlineData((ushort)3, (ushort)3, true)]
    [InlineData((ushort)2, (ushort)3, false)]
    public void SavedModListLoadsOnlyWithTheSameModsAtTheSavedBuildOrNewer(ushort loadedBuild, ushort savedBuild, bool loads)
    {
        using (var server = new HeadlessServer())
        {
            var workshop = new WorkshopModContainer(123) { BuildNumber = savedBuild };
            var manager = LoadDependencies(server, "baseart_lofi", workshop);
            var stream = new uLink.BitStream(true);
            manager.WriteToStream(stream);

            // The mod list was written with the saved build, and the build is changed afterwards
            // to test the comparison: loaded 3 against saved 3 passes and consumes the whole
            // stream, while loaded 2 against saved 3 fails.
            workshop.BuildNumber = loadedBuild;
            Assert.Equal(loads, manager.SaveDependenciesLoaded(stream));
            if (loads) Assert.Equal(0, stream.bytesRemaining);
        }
    }

    [Fact]
    public void SavedModListNamingAMissingBundledModDoesNotLoad()
    {
        var stream = new uLink.BitStream(true);
        // The list is written by one server and read by a fresh one whose default list names only
        // other, so the saved baseart_lofi cannot be found.
        using (var server = new HeadlessServer())
            LoadDependencies(server, "baseart_lofi").WriteToStream(stream);
        using (var server = new HeadlessServer())
        {
            Assert.False(LoadDependencies(server, "other").SaveDependenciesLoaded(stream));
            Assert.Contains("Mod not found: baseart_lofi (0)", server.Log);
        }
    }

    [Fact]
    public void ModRecordWithAReplacementTargetOverridesTheTargetAsset()
    {
        using (var server = new HeadlessServer())
        {
            var original = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            var modded = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "base-key", Name = "Heat", Object = original, Type = typeof(EntityFluidEffectKey) });
            var manifest = new HurtAssetManifestFile { ModName = "Mod", WorkshopId = 123 };
            manifest.Records.Add(new HurtAssetDatabaseRecord { Guid = "mod-key", Name = "ModHeat", Object = modded, Type = typeof(EntityFluidEffectKey), ReplacementTarget = "base-key" });
            // Registration has to come before ApplyAssetOverrides, which points each replacement
            // target at the record that names it.
            manifest.RegisterInDB();
            RuntimeHurtDB.Instance.ApplyAssetOverrides();

            // References to the base asset now lead to the mod's asset; the mod's own asset stays itself.
            Assert.Same(modded, RuntimeHurtDB.Instance.ResolveProxy(original));
            Assert.Same(modded, RuntimeHurtDB.Instance.GetObjectByGuid<EntityFluidEffectKey>("base-key"));
            Assert.Same(modded, RuntimeHurtDB.Instance.ResolveProxy(modded));
        }
    }

    [Theory]
    [InlineData(typeof(GameModeDeathmatchConfiguration), typeof(GameModeTeamDeathmatch))]
    [InlineData(typeof(GameModeWorldEventDeathmatchConfiguration), typeof(GameModeWorldEventDeathmatch))]
    public void LevelGameModeConfigurationPicksItsLogicOnTheLevelRoot(System.Type configType, System.Type logicType)
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(2);
            var root = new GameObject("Level").AddComponent<LevelRootRegister>();
            var config = (GameModeConfiguration)ScriptableObject.CreateInstance(configType);
            root.GameModeConfiguration = config;
            // CheckGameMode reads the configuration from the level root, and the logic component
            // of the matching type ends up on that same GameObject, holding that configuration.
            Assert.True(server.Game.CheckGameMode());
            Assert.IsType(logicType, server.Game.GameMode);
            Assert.Same(root.GetComponent(logicType), server.Game.GameMode);
            Assert.Same(config, server.Game.GameMode.GetConfiguration());
        }
    }
}
