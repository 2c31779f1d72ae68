using System.Collections.Generic;
using System.Reflection;
using Modding;
using UnityEngine;
using Xunit;

/// <summary>Server mods (G1), the mod list sent to clients and checked against saves, and the level's game mode (H3).</summary>
public class ModTests
{
    [Fact]
    public void LoadmodQueuesEachWorkshopIdWhileReadyAndStopsAtABadOne()
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(2);
            var lines = server.Run("loadmod 123 456 x 789");
            Assert.Contains("Added mod: 123", lines);
            Assert.Contains("Added mod: 456", lines);
            Assert.Contains("Invalid format, you must enter loadmod <workshopID>", lines);
            Assert.DoesNotContain("Added mod: 789", lines);
            Assert.True(ModManagerServer.Instance.IsLoading());
        }
    }

    static List<IModContainer> Mods(ModManagerServer manager) =>
        (List<IModContainer>)typeof(ModManagerServer).BaseType.GetField("Mods", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);

    [Theory]
    [InlineData((ushort)3, (ushort)3, true)]
    [InlineData((ushort)5, (ushort)3, true)]
    [InlineData((ushort)2, (ushort)3, false)]
    public void SavedModListLoadsOnlyWithTheSameModsAtTheSavedBuildOrNewer(ushort loadedBuild, ushort savedBuild, bool loads)
    {
        using (var server = new HeadlessServer())
        {
            var manager = ModManagerServer.Instance;
            var mods = Mods(manager);
            mods.Add(new ConcreteModContainer("shared").SetSharedEnvironment(true));
            mods.Add(new ConcreteModContainer("base").SetDependencyName("baseart_lofi"));
            mods.Add(new WorkshopModContainer(123) { BuildNumber = savedBuild });
            var stream = new uLink.BitStream(true);
            manager.WriteToStream(stream);

            ((WorkshopModContainer)mods[2]).BuildNumber = loadedBuild;
            Assert.Equal(loads, manager.SaveDependenciesLoaded(stream));
            if (loads) Assert.Equal(0, stream.bytesRemaining);
            mods.Clear();
        }
    }

    [Fact]
    public void SavedModListNamingAMissingBundledModDoesNotLoad()
    {
        using (var server = new HeadlessServer())
        {
            var manager = ModManagerServer.Instance;
            var mods = Mods(manager);
            mods.Add(new ConcreteModContainer("base").SetDependencyName("baseart_lofi"));
            var stream = new uLink.BitStream(true);
            manager.WriteToStream(stream);
            ((ConcreteModContainer)mods[0]).DependencyName = "other";
            Assert.False(manager.SaveDependenciesLoaded(stream));
            Assert.Contains("Mod not found: baseart_lofi (0)", server.Log);
            mods.Clear();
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
            Assert.True(server.Game.CheckGameMode());
            Assert.IsType(logicType, server.Game.GameMode);
            Assert.Same(root.GetComponent(logicType), server.Game.GameMode);
            Assert.Same(config, server.Game.GameMode.GetConfiguration());
        }
    }
}
