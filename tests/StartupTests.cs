/*
 * Drives a headless server through startup: a non-genuine build logs its start line and asks to
 * quit, while a genuine one reads autoexec.cfg and runs its commands within the first frames.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartupTests
{
    [Fact]
    public void NotGenuineBuildLogsStartLineAndQuits()
    {
        using (var server = new HeadlessServer(genuine: false))
        {
            Assert.Contains(server.Log, l => l.StartsWith("Starting Game. Save Version: 1.0.0.6"));
            Assert.True(Application._quitRequested);
        }
    }

    [Fact]
    public void GenuineHeadlessBuildRunsAutoexecCommands()
    {
        // Commands are separated by newlines, and also by semicolons within a line, so the server
        // name is set before quit runs.
        File.WriteAllText("autoexec.cfg", "version\nservername Test Server;quit\n");
        try
        {
            using (var server = new HeadlessServer())
            {
                // Nothing from autoexec has run at construction; the commands, quit included, take
                // effect during the following frames.
                Assert.False(Application._quitRequested);
                server.Frames(3);
                Assert.Equal(EGameState.Ready, server.Game.GameState);
                Assert.Contains(server.Log, l => l.Contains("Game version: 1.0.0.6"));
                Assert.Equal("Test Server", server.Game.ServerConfig.GameName);
                Assert.True(Application._quitRequested);
            }
        }
        finally { File.Delete("autoexec.cfg"); }
    }
}
