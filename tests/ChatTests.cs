/*
 * Exercises chat on the headless server and client: server-side text cleanup, the per-player spam
 * budget and mutes as they show in the chat log file, the client's saved mute list, the console's
 * bounded log history, wire round trips of each chat message kind, and item pings gated by server
 * config. Server tests start the network with InitializeServer, register a player with Join, and
 * deliver RPCs with Peer.Send as that player. They disconnect in finally. Tests that read
 * chatlog.txt delete it before and after, so counts start from zero.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class ChatTests
{
    /// <summary>
    /// The cases trace the cleanup. Tags are removed whatever their case. A tag that re-forms once
    /// an inner tag is stripped ("&lt;&lt;b&gt;b&gt;" leaves "&lt;b&gt;") is stripped as well.
    /// Surrounding spaces and the two listed characters are dropped. Banned words are masked
    /// regardless of case, with one ♥ per letter, so "FOOL" becomes four hearts.
    /// </summary>
    [Theory]
    [InlineData("<color=#ff0000>red</color> <SIZE=40>big</size>", "red big")]
    [InlineData("<<b>b>nested<</b>/b>", "nested")]
    [InlineData("  a\u2800b\u15FDc  ", "abc")]
    [InlineData("You are a FOOL, fool", "You are a ♥♥♥♥, ♥♥♥♥")]
    public void CleanupGeneralStripsTagsBadCharsAndMasksBannedWords(string input, string expected)
    {
        // The banned-word list is a private static, so it is swapped through reflection and
        // restored in finally; otherwise later tests would run with only "fool" banned.
        var field = typeof(ChatManagerServer).GetField("_bannedWords", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var saved = field.GetValue(null);
        field.SetValue(null, new List<string> { "fool" });
        try { Assert.Equal(expected, ChatManagerServer.CleanupGeneral(input)); }
        finally { field.SetValue(null, saved); }
    }

    /// <summary>A connected player with a session and identity, as the server keeps them.</summary>
    static (uLink.NetworkMessageInfo info, ulong steamId) Join(HeadlessServer server)
    {
        var player = new uLink.NetworkPlayer(5);
        var id = new CSteamID(76561198000000077UL);
        var identity = new PlayerIdentity { SteamId = id, Name = "Bob" };
        // The player is stored in both maps, keyed by network player and by Steam id; the chat log
        // line shows the SteamID and Name set here.
        server.Game._playerSessions[player] = new PlayerSession { Player = player, SteamId = id, Identity = identity };
        server.Game.GetIdentifierMap()[id] = identity;
        return (new uLink.NetworkMessageInfo(player), id.m_SteamID);
    }

    /// <summary>
    /// A missing chatlog.txt counts as zero lines, so a test can assert that nothing was logged
    /// without the read throwing.
    /// </summary>
    static int ChatLogLines() { return File.Exists("chatlog.txt") ? File.ReadAllLines("chatlog.txt").Length : 0; }

    [Fact]
    public void SpamBudgetLetsSixteenMessagesThroughThenMutes()
    {
        File.Delete("chatlog.txt");
        using (var server = new HeadlessServer())
        {
            try
            {
                server.Frames(2);
                uLink.Network.InitializeServer(10, 12871);
                var (info, steamId) = Join(server);
                // Twenty messages arrive within one frame with no time passing, and only the first
                // sixteen may reach the log.
                for (int i = 0; i < 20; i++) Peer.Send(info.sender, ChatManagerServer.Instance, "SendPlayerMessage", "<b>hi</b> " + i);
                var lines = File.ReadAllLines("chatlog.txt");
                Assert.Equal(16, lines.Length);
                // The first line ends with the sender's Steam id, the name, and "hi 0" with its
                // "<b>" tags gone, so cleanup happens before logging.
                Assert.EndsWith($"SteamID: {steamId} Name: Bob : hi 0", lines[0]);
            }
            finally { uLink.Network.Disconnect(); File.Delete("chatlog.txt"); }
        }
    }

    [Fact]
    public void MuteCommandSilencesPlayerUntilUnmute()
    {
        File.Delete("chatlog.txt");
        using (var server = new HeadlessServer())
        {
            try
            {
                server.Frames(2);
                // The command refuses to run until the network is initialised as a server.
                Assert.Contains("Must be executed on the server!", server.Run("mute 1 60"));
                uLink.Network.InitializeServer(10, 12871);
                var (info, steamId) = Join(server);
                // The argument is matched as a Steam id, and 5 is only the network player number,
                // so no player is found.
                Assert.Contains("No player found with ID 5", server.Run("mute 5 60"));
                Assert.Contains($"Muted player {steamId} for 60 seconds", server.Run($"mute {steamId} 60"));
                Peer.Send(info.sender, ChatManagerServer.Instance, "SendPlayerMessage", "muted words");
                // A muted player's message never reaches the log.
                Assert.Equal(0, ChatLogLines());

                Assert.Contains($"Unmuted player {steamId}", server.Run($"unmute {steamId}"));
                Peer.Send(info.sender, ChatManagerServer.Instance, "SendPlayerMessage", "free again");
                Assert.Equal(1, ChatLogLines());
            }
            finally { uLink.Network.Disconnect(); File.Delete("chatlog.txt"); }
        }
    }

    [Fact]
    public void ClientMutesAreSavedToFileAndNoticed()
    {
        var path = GameManagerUtilities.GetConfigurationPath() + "clientmutes.txt";
        // Engine state is reset before and after, so the client manager and the objects created
        // here do not leak into other tests.
        EngineLoop.Reset();
        try
        {
            var chat = new GameObject("Chat").AddComponent<ChatManagerClient>();
            // Each Mute and Unmute call reports its outcome as a ServerChatMessage appended to the
            // history; this reads the newest one.
            string Last() => ((ServerChatMessage)chat.ChatHistory.Last()).Message;

            chat.Mute(Singleton<SteamworksManagerClient>.Instance.GetSteamId().m_SteamID);
            Assert.Equal("You cannot mute yourself", Last());
            chat.Mute(42);
            Assert.Equal("Muted 42", Last());
            // The file holds one muted Steam id per line.
            Assert.Equal(new[] { "42" }, File.ReadAllLines(path));
            chat.Mute(42);
            Assert.Equal("42 is already muted", Last());
            Assert.True(chat.IsMuted(42));

            chat.Unmute(42);
            Assert.Equal("Unmuted 42", Last());
            Assert.False(chat.IsMuted(42));
            // Once the last mute is removed, the file is deleted rather than left empty.
            Assert.False(File.Exists(path));
        }
        finally { EngineLoop.Reset(); File.Delete(path); }
    }

    [Fact]
    public void ConsoleKeepsLastTwoHundredLogLines()
    {
        using (var server = new HeadlessServer())
        {
            var console = ConsoleManager.Instance;
            for (int i = 0; i < 250; i++) console.AppendLine("line " + i);
            var head = console.LogLines.HeadTime;
            Assert.Equal("line 249", console.LogLines.GetTime(head).Text);
            Assert.Equal("line 50", console.LogLines.GetTime(head - 199).Text);
            Assert.False(console.LogLines.HasTime(head - 200));
        }
    }
    [Fact]
    public void ClientReadsEveryChatMessageKindAsTheServerWroteIt()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                server.Frames(2);
                uLink.Network.InitializeServer(10, 12871);
                var (info, steamId) = Join(server);
                var session = server.Game.GetSession(info.sender);
                var sent = new IChatMessage[]
                {
                    new ServerChatMessage("hello", Color.red, false),
                    new PlayerChatMessage(steamId, "hi", Color.green, Color.blue, "TAG", Color.yellow),
                    new PlayerDeathMessage { PlayerName = "Bob", SteamID = steamId, SourceDescriptionKey = "a", HitboxKey = "b", EntitySourceKey = "c" },
                    new PlayerConnectionMessage(session),
                    new PlayerDisconnectionMessage(session),
                    new ItemPingMessage(steamId, 12),
                };
                var chat = Peer.Bind(new GameObject("Chat").AddComponent<ChatManagerClient>(), 20);
                foreach (var message in sent)
                {
                    var stream = new uLink.BitStream(false);
                    message.Serialize(stream);
                    Peer.Send(uLink.NetworkPlayer.server, chat, "ReceiveChatMessage", stream);
                }
                // The client builds new message objects when it reads them, so this passes only if
                // each kind compares equal by content, in the order sent.
                Assert.Equal(sent, chat.ChatHistory);
            }
            finally { uLink.Network.Disconnect(); }
        }
    }

    /// <summary>
    /// The server logs an item ping only when ItemPingEnabled is set in its config; the logged line
    /// ends with "Item Ping: " and the item's id.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ItemPingIsLoggedOnlyWhenEnabled(bool enabled)
    {
        File.Delete("chatlog.txt");
        using (var world = new ItemWorld())
        {
            try
            {
                var storage = world.Storage(10);
                world.Host(storage);
                var item = world.Stack(storage, 0, 3);
                var (info, _) = Join(world.Server);
                world.Server.Game.ServerConfig.ItemPingEnabled = enabled;
                Peer.Send(info.sender, ChatManagerServer.Instance, "SendPlayerItemPing", item.ItemId);
                Assert.Equal(enabled ? 1 : 0, ChatLogLines());
                if (enabled) Assert.EndsWith("Item Ping: " + item.ItemId, File.ReadAllLines("chatlog.txt")[0]);
            }
            finally { File.Delete("chatlog.txt"); }
        }
    }
}
