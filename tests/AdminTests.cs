/*
 * Drives a console-hosted server through its admin commands and checks the returned lines, the
 * game's admin and config state, BanManager, and the banlist.txt file the server reads at start
 * and rewrites on each change. Tests that touch banlist.txt delete it before starting the server
 * and again in finally, so each one starts from an empty list and leaves none behind. Lobby is
 * used where a connected player and the hosting state matter, and AdminMessageSent reads the RPC
 * dump in the log to tell whether a chat message went out.
 */
using System.IO;
using System.Linq;
using Steamworks;
using uLink;
using UnityEngine;
using Xunit;

public class AdminTests
{
    [Fact]
    public void AddAdminMakesIdAdminAndAdminsCannotBeBanned()
    {
        // The server loads this file as it starts, so the file must be gone before Start for the
        // ban list to begin empty.
        File.Delete("banlist.txt");
        try
        {
            using (var server = ConsoleScene.Start())
            {
                // An argument that is not a steamid64 gets the usage text instead of an admin
                // entry.
                Assert.Contains("Invalid format, you must enter steamid64 (use playerid to query)", server.Run("addadmin bob"));
                Assert.Contains("Admin user added: 76561198000000042", server.Run("addadmin 76561198000000042"));
                Assert.True(server.Game.IsAdmin(new CSteamID(76561198000000042UL)));
                // Once the id is an admin, ban refuses it and BanManager still reports it as not
                // banned.
                Assert.Contains("Can't ban an admin", server.Run("ban 76561198000000042"));
                Assert.False(BanManager.Instance.IsBanned(76561198000000042UL));
            }
        }
        finally { File.Delete("banlist.txt"); }
    }

    [Fact]
    public void BanAndUnbanRewriteTheBanList()
    {
        File.Delete("banlist.txt");
        try
        {
            using (var server = ConsoleScene.Start())
            {
                // One ban leaves the file holding just that id, one id per line.
                Assert.Contains("User banned 123", server.Run("ban 123"));
                Assert.True(BanManager.Instance.IsBanned(123));
                Assert.Equal(new[] { "123" }, File.ReadAllLines("banlist.txt"));

                Assert.Contains("User unbanned", server.Run("unban 123"));
                Assert.False(BanManager.Instance.IsBanned(123));
                // Unbanning rewrites the file without the id, and a second unban of the same id
                // finds nothing.
                Assert.Empty(File.ReadAllLines("banlist.txt"));
                Assert.Contains("User not found", server.Run("unban 123"));
            }
        }
        finally { File.Delete("banlist.txt"); }
    }

    [Fact]
    public void BanListIsLoadedAtStartSkippingBadLinesAndKeptOnSave()
    {
        // Of these four lines only 5 and 7 load. The save after ban 9 writes back 5, 7 and 9 in
        // that order, so the text line and the negative number do not survive the rewrite.
        File.WriteAllLines("banlist.txt", new[] { "5", "not a number", "-3", "7" });
        try
        {
            using (var server = ConsoleScene.Start())
            {
                Assert.True(BanManager.Instance.IsBanned(5));
                Assert.True(BanManager.Instance.IsBanned(7));
                Assert.False(BanManager.Instance.IsBanned(6));
                server.Run("ban 9");
                Assert.Equal(new[] { "5", "7", "9" }, File.ReadAllLines("banlist.txt"));
            }
        }
        finally { File.Delete("banlist.txt"); }
    }

    [Fact]
    public void AFailedGlobalBanListFetchIsRetriedTwoMinutesLater()
    {
        using (var server = ConsoleScene.Start())
        {
            // The first fetch fails exactly once during start.
            Assert.Single(server.Log, l => l == "Failed to fetch global ban list!");
            // Unity clamps a frame's deltaTime to maximumDeltaTime, so raising the limit lets this
            // single 121-second frame pass the two-minute retry delay in one step. The two frames
            // after it give the retry its turn to run and log a second failure.
            Time.maximumDeltaTime = 121f;
            EngineLoop.RunFrame(121f);
            server.Frames(2);
            Assert.Equal(2, server.Log.Count(l => l == "Failed to fetch global ban list!"));
        }
    }

    /// <summary>Whether "adminmessage" sends a chat message to the players, as the RPC dump (crpcl) lists what is sent.</summary>
    static bool AdminMessageSent(HeadlessServer server)
    {
        // The first flush clears what earlier calls put in the dump. The log count taken after the
        // command marks where its lines start, so only the output of the second flush is searched.
        HNetworkManager.Instance.FlushRPCDump();
        server.Run("adminmessage hello");
        int start = server.Log.Count;
        HNetworkManager.Instance.FlushRPCDump();
        return server.Log.Skip(start).Any(l => l.StartsWith("RPC dump:") && l.Contains(" ReceiveChatMessage"));
    }

    [Fact]
    public void KickAndAdminMessageNeedHostingState()
    {
        using (var lobby = new Lobby())
        {
            var server = lobby.Server;
            var player = lobby.Admitted();
            // Turns on the RPC dump that AdminMessageSent reads.
            server.Run("crpcl 1");
            // Before MarkHosting both commands are refused: kick with the server-only message, and
            // adminmessage by sending nothing. After it, kick gets as far as looking up the code
            // and finds no player 999.
            Assert.Contains("Must be executed on the server", server.Run("kick 999 cheating"));
            Assert.False(AdminMessageSent(server));
            lobby.MarkHosting();
            Assert.Contains("No player found with that code.", server.Run("kick 999 cheating"));
            Assert.True(AdminMessageSent(server));
        }
    }

    [Fact]
    public void GreetingMessageWithoutTextPrintsUsage()
    {
        using (var server = ConsoleScene.Start())
        {
            // A bare greetingmessage prints its usage and leaves the configured greeting as it
            // was.
            var before = server.Game.ServerConfig.GreetingMessage;
            Assert.Contains("Invalid format, you must enter greetingmessage <value>", server.Run("greetingmessage"));
            Assert.Equal(before, server.Game.ServerConfig.GreetingMessage);
        }
    }

    /// <summary>
    /// Each case sets one limit above 160 and expects it cut to 160; a zero marks the limit that
    /// case does not check.
    /// </summary>
    [Theory]
    [InlineData("maxplayers 500", 160, 0)]
    [InlineData("connectionqueuesize 400", 0, 160)]
    public void PlayerAndQueueLimitsAreCappedAt160(string command, int maxPlayers, int queue)
    {
        using (var server = ConsoleScene.Start())
        {
            server.Run(command);
            if (maxPlayers > 0) Assert.Equal(maxPlayers, server.Game.ServerConfig.MaxPlayers);
            if (queue > 0) Assert.Equal(queue, server.Game.ServerConfig.ConnectionQueueSize);
        }
    }

    [Fact]
    public void WhileHostingMaxPlayersCannotRiseAndQueueSizeCannotChange()
    {
        using (var server = ConsoleScene.Start())
        {
            try
            {
                // The stub's InitializeServer only enters the server state, and SetState marks the
                // game as hosting. Network is static, so finally disconnects it to keep the server
                // state out of later tests.
                Network.InitializeServer(20, 12871);
                server.SetState(EGameState.Hosting);
                // While hosting, max players may go down (30 is refused from 20, 15 is accepted),
                // but the queue size may not change at all.
                Assert.Contains("Can't increase max players while a server is running", server.Run("maxplayers 30"));
                server.Run("maxplayers 15");
                Assert.Equal(15, server.Game.ServerConfig.MaxPlayers);
                var queue = server.Game.ServerConfig.ConnectionQueueSize;
                Assert.Contains("Can't change the connection queue size while a server is running", server.Run("connectionqueuesize 5"));
                Assert.Equal(queue, server.Game.ServerConfig.ConnectionQueueSize);
            }
            finally { if (Network.isServer) Network.Disconnect(); }
        }
    }

    [Fact]
    public void TestBanRunsTheBanNotificationScriptWithTheAttackerAddress()
    {
        // The script echoes its first argument, so its output shows which address testban passes
        // to it.
        File.WriteAllText("handle_ddos_ip.sh", "echo blocked $1");
        try
        {
            using (var server = ConsoleScene.Start())
            {
                var lines = server.Run("testban");
                // The script is run by a path ending in /../handle_ddos_ip.sh, with the test
                // address as its only argument. Its echoed line, newline included, is among the
                // returned lines, and Done comes last.
                Assert.Contains(lines, l => l.StartsWith("Running ban notification script: ") && l.EndsWith("/../handle_ddos_ip.sh 98.235.179.2"));
                Assert.Contains("blocked 98.235.179.2\n", lines);
                Assert.Equal("Done", lines.Last());
            }
        }
        finally { File.Delete("handle_ddos_ip.sh"); }
    }
}
