// The example host: does the engine player's part for a headless dedicated server. It builds the objects that the
// startup scene holds, then runs the frame loop until the game quits. The command line reaches the game unchanged,
// so `-exec "cmd;cmd"` and autoexec.cfg go through GameManager.RunStartupCommands.
using UnityEngine;

public static class Program
{
    /// <summary>The startup scene: made inactive, set up as the scene file would, then woken at once.</summary>
    public static GameManager BuildStartupScene()
    {
        var scene = new GameObject("Startup");
        scene.SetActive(false);
        var game = scene.AddComponent<GameManager>();
        game.HeadlessBuild = true;
        scene.AddComponent<SteamworksManagerClient>().IsHeadlessServer = true;
        scene.AddComponent<ConsoleManager>();
        scene.AddComponent<ChatManagerServer>();
        scene.AddComponent<BanManager>();
        scene.AddComponent<GameSerializer>();
        scene.AddComponent<TimeManager>();
        scene.AddComponent<AFKManager>();
        scene.AddComponent<HNetworkManager>();
        scene.AddComponent<GlobalItemManager>();
        // The scene's network view: its fixed id is assigned when the server starts.
        scene.AddComponent<HNetworkView>();
        var view = scene.AddComponent<AssignManualView>();
        view.ID = 1;
        view.ServerPrefab = view.ClientPrefab = scene;
        scene.SetActive(true);
        return game;
    }

    private static void Main()
    {
        BuildStartupScene();
        EngineLoop.Run();
    }
}
