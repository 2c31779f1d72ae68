using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>
/// The headless server listening (uLink server state, Steam game server with its auth callbacks), players joining
/// through the transport's connect callback with the login data a client writes: SteamID, auth ticket, name.
/// </summary>
public sealed class Lobby : IDisposable
{
    public const ulong Bob = 76561198000000101UL;
    public readonly HeadlessServer Server = new HeadlessServer();
    public GameManager Game => Server.Game;

    public Lobby(bool steam = true, params string[] commands)
    {
        // Commands run after the startup frames and before Steam and the transport start, so
        // settings such as maxplayers, bindip, queryport and the account token are already in
        // place when they initialize.
        Server.Frames(2);
        foreach (var command in commands) Server.Run(command);
        // Without Steam no ticket is ever validated, which is what the "nosteam" refusal waits on.
        if (steam) SteamworksManagerClient.Instance.InitializeServer();
        // The connection limit covers the slots plus the queue, so players beyond maxplayers can
        // still connect and be queued.
        Network.InitializeServer(Game.ServerConfig.MaxPlayers + Game.ServerConfig.ConnectionQueueSize, 12871);
    }

    /// <summary>The Hosting state the level load ends in, entered through the setter with a level root present.</summary>
    public void MarkHosting() =>
        Server.SetState(EGameState.Hosting);

    /// <summary>Joins with a ticket carrying steamId, whose licence Steam says owner owns (the player itself unless named).</summary>
    public NetworkPlayer Connect(ulong steamId = Bob, string name = "Bob", ulong? owner = null) =>
        Server.Connect(steamId, name, owner);

    /// <summary>The client's RPCClientReady, sent once it has loaded the level.</summary>
    public void Ready(NetworkPlayer player) => Peer.Send(player, Game, "RPCClientReady");

    /// <summary>Connected, Steam ticket validated, admitted while hosting: what comes before the level is needed.</summary>
    public NetworkPlayer Admitted(ulong steamId = Bob)
    {
        var player = Connect(steamId);
        // These frames let the Steam ticket validation complete before the client reports ready.
        Server.Frames(2);
        Ready(player);
        Server.Frames(2);
        return player;
    }

    /// <summary>
    /// An empty array rather than null, so callers can pass it as params or Append further commands
    /// to it.
    /// </summary>
    public static string[] AdminIf(bool admin) => admin ? new[] { $"addadmin {Bob}" } : new string[0];

    /// <summary>
    /// Returns null when no such kick was logged. The reason may sit anywhere after " for ", so a
    /// longer logged reason still matches.
    /// </summary>
    public string Kick(string reason) => Server.Log.FirstOrDefault(l => l.StartsWith("Kicked player ") && l.Contains(" for " + reason));

    public void Dispose()
    {
        // The transport is static and listens on a fixed port, so it is shut down before the
        // server is disposed.
        if (Network.isServer) Network.Disconnect();
        Server.Dispose();
    }
}

public class PlayerTests
{
    [Fact]
    public void JoiningPlayerGetsIdentityValidatedSessionAndASlotOnceHosting()
    {
        using (var lobby = new Lobby())
        {
            // The markup in the name is dropped: the identity is named plain "Bob".
            var player = lobby.Connect(name: "<b>Bob</b>");
            Assert.Contains($"Creating new identity for steamid {Lobby.Bob}", lobby.Server.Log);
            var session = lobby.Game.GetSession(player);
            Assert.Equal("Bob", session.Identity.Name);
            Assert.Same(session.Identity, lobby.Game.GetIdentity(Lobby.Bob));

            lobby.Server.Frames(2);
            Assert.Equal(EAuthSessionResponse.k_EAuthSessionResponseOK, session.ValidationResponse);

            lobby.Ready(player);
            // Waiting alone never gives a slot. The slot only comes once the state is Hosting.
            lobby.Server.Frames(5);
            Assert.False(session.IsActiveSlot);
            lobby.MarkHosting();
            lobby.Server.Frames(2);
            Assert.True(session.IsActiveSlot);
            Assert.Same(session, session.Identity.ConnectedSession);
            Assert.DoesNotContain(lobby.Server.Log, l => l.StartsWith("Kicked player "));
            Assert.True(player.isConnected);
        }
    }

    [Theory]
    [InlineData("banned", "Unknown", "You are banned from this server")]
    [InlineData("longname", "Unknown", "Name is too long")]
    [InlineData("twice", "Unknown", "Active session with same SteamID")]
    [InlineData("family", "Bob", "Family sharing not allowed")]
    [InlineData("unlicensed", "Bob", "k_EAuthSessionResponseNoLicenseOrExpired")]
    [InlineData("nosteam", "Bob", "Steam verification timed out")]
    public void RefusedJoinIsLoggedAsKickWithTheReasonAndClosed(string refusal, string loggedName, string reason)
    {
        // The ban list is a file in the working directory. It is removed before and after so a ban
        // from one case cannot refuse another.
        System.IO.File.Delete("banlist.txt");
        try
        {
            using (var lobby = new Lobby(steam: refusal != "nosteam", refusal == "banned" ? new[] { $"ban {Lobby.Bob}" } : new string[0]))
            {
                var first = refusal == "twice" ? lobby.Connect() : default(NetworkPlayer);
                // 33 characters is enough to be refused as too long. An owner of Bob + 1 makes the
                // licence a shared one, and an owner of 0 means nobody owns it.
                var player = lobby.Connect(name: refusal == "longname" ? new string('x', 33) : "Bob", owner: refusal == "family" ? Lobby.Bob + 1 : refusal == "unlicensed" ? 0 : (ulong?)null);
                if (refusal == "nosteam" || refusal == "unlicensed") lobby.Ready(player);
                // The Steam timeout needs far more frames than the other refusals.
                lobby.Server.Frames(refusal == "nosteam" ? 700 : 30);

                Assert.StartsWith($"Kicked player {loggedName}(10.0.0.5) for {reason}", lobby.Kick(reason));
                Assert.False(player.isConnected);
                Assert.Null(lobby.Game.GetSession(player));
                // The duplicate SteamID refuses the newcomer and leaves the first session
                // connected.
                if (refusal == "twice") Assert.True(first.isConnected);
            }
        }
        finally { System.IO.File.Delete("banlist.txt"); }
    }

    [Fact]
    public void FullServerQueuesPlayersPromotesOnLeaveAndJumpQueueSkips()
    {
        // 76561198000000109 is Bob + 8, the admin joined below.
        using (var lobby = new Lobby(true, "maxplayers 1", "addadmin 76561198000000109"))
        {
            lobby.MarkHosting();
            var first = lobby.Admitted(Lobby.Bob);
            var second = lobby.Admitted(Lobby.Bob + 1);
            var third = lobby.Admitted(Lobby.Bob + 2);
            var admin = lobby.Admitted(Lobby.Bob + 8);
            Assert.True(lobby.Game.GetSession(first).IsActiveSlot);
            // With one slot taken, the admin still gets a slot while second and third wait, so the
            // queue holds 2.
            Assert.True(lobby.Game.GetSession(admin).IsActiveSlot);
            Assert.False(lobby.Game.GetSession(second).IsActiveSlot);
            Assert.Equal(2, lobby.Game.GetQueueSize());

            Network.CloseConnection(first, true);
            Network.CloseConnection(admin, true);
            lobby.Server.Frames(1);
            // Two sessions left but only one slot is free, so only the head of the queue is
            // promoted.
            Assert.True(lobby.Game.GetSession(second).IsActiveSlot);
            Assert.False(lobby.Game.GetSession(third).IsActiveSlot);

            // jumpqueue gives a slot past the limit of 1, which leaves the queue empty.
            Assert.Contains("Player jumped", lobby.Server.Run($"jumpqueue {Lobby.Bob + 2}"));
            Assert.True(lobby.Game.GetSession(third).IsActiveSlot);
            Assert.Equal(0, lobby.Game.GetQueueSize());
        }
    }

    [Fact]
    public void DisconnectLogsAndKeepsTheBodySoRejoinIsRefusedAsCombatLog()
    {
        using (var lobby = new Lobby())
        {
            lobby.MarkHosting();
            var player = lobby.Admitted();
            var identity = lobby.Game.GetSession(player).Identity;

            Network.CloseConnection(player, true);
            Assert.Contains("Player disconnected - Bob", lobby.Server.Log);
            Assert.Null(lobby.Game.GetSession(player));
            // The session is gone but the identity still points at it: the body stays in the
            // world.
            Assert.NotNull(identity.ConnectedSession);

            var again = lobby.Connect();
            lobby.Server.Frames(30);
            Assert.NotNull(lobby.Kick("Combat log player still in world"));
            Assert.False(again.isConnected);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KickByIdPrefixDisconnectsPlayerButNeverAnAdmin(bool admin)
    {
        using (var lobby = new Lobby(true, Lobby.AdminIf(admin)))
        {
            lobby.MarkHosting();
            var player = lobby.Admitted();
            // "765611980000001" is the first 15 digits of Bob's SteamID. Every word after the id
            // forms the reason.
            lobby.Server.Run("kick 765611980000001 cheating hard");
            lobby.Server.Frames(30);

            Assert.Equal(!admin, lobby.Kick("cheating hard") != null);
            Assert.Equal(admin, player.isConnected);
            if (admin) Assert.Contains($"Failed to kick player {Lobby.Bob} for cheating hard as they had admin rights!", lobby.Server.Log);
        }
    }

    [Theory]
    [InlineData("maxping 100", 500, false, true)]
    [InlineData("maxping 100", 50, false, false)]
    [InlineData("maxping 100", 500, true, false)]
    [InlineData("maxping 999", 5000, false, false)]
    public void PingCheckKicksNonAdminsAboveMaxPingAfterFiveMinutes(string maxPing, int ping, bool admin, bool kicked)
    {
        // A maxping of 999 is asserted to leave even a 5000 ms ping alone.
        using (var lobby = new Lobby(true, Lobby.AdminIf(admin).Append(maxPing).ToArray()))
        {
            lobby.MarkHosting();
            var player = lobby.Admitted();
            // Set when the join completes, which needs the level.
            lobby.Game.GetSession(player).ConnectionTime = Time.time;
            Network.GetPeer(player.id).ping = ping;

            // With the cap raised, each frame advances the clock by a full 10 s. After 34 frames,
            // 340 s in, there is no kick yet. After 14 more, 480 s in, there is.
            Time.maximumDeltaTime = 10f;
            for (int i = 0; i < 34; i++) EngineLoop.RunFrame(10f);
            Assert.Null(lobby.Kick("Your ping is too high to play on this server"));
            for (int i = 0; i < 14; i++) EngineLoop.RunFrame(10f);

            Assert.Equal(kicked, lobby.Kick("Your ping is too high to play on this server") != null);
            Assert.Equal(!kicked, player.isConnected);
        }
    }

    [Fact]
    public void AfkCheckStillKicksAnIdlePlayerWhenAnotherSpawnedWithoutAMemoryObject()
    {
        using (var world = new Survival("afkkicktime 60"))
        {
            var idle = world.Join();
            // The pools filled again from a player entity prefab without a memory object.
            UnityEngine.Object.DestroyImmediate(RuntimeAssetManager.Instance.RefList.PlayerEntity.GetComponent<MemoryObjectPlayer>());
            NetworkObjectPool.Instance.InitializePools(true);
            var other = world.Join(Lobby.Bob + 1);
            Assert.Null(world.Entity(other).GetComponent<MemoryObjectPlayer>());

            Time.maximumDeltaTime = 10f;
            // 8 frames of 10 s is 80 s, past the 60 s afkkicktime. The frames after that let the
            // kick complete.
            for (int i = 0; i < 8; i++) EngineLoop.RunFrame(10f);
            world.Lobby.Server.Frames(30);
            Assert.False(idle.isConnected);
        }
    }

    [Theory]
    [InlineData("rcon", true)]
    [InlineData("rcon", false)]
    [InlineData("chat", true)]
    [InlineData("chat", false)]
    public void RemoteCommandsRunOnlyForAdmins(string channel, bool admin)
    {
        using (var lobby = new Lobby(true, Lobby.AdminIf(admin)))
        {
            lobby.MarkHosting();
            var info = new NetworkMessageInfo(lobby.Admitted());
            // Counts taken before sending, so only replies and log lines caused by this command
            // are examined.
            int sent = Network.GetPeer(info.sender.id).sent.Count;
            int start = lobby.Server.Log.Count;
            if (channel == "rcon") Peer.Send(info.sender, ConsoleManager.Instance, "RCON", "friendlyfire 0");
            else Peer.Send(info.sender, ChatManagerServer.Instance, "SendPlayerMessage", "/friendlyfire 0");
            var logged = lobby.Server.Log.Skip(start).ToList();
            var replies = Peer.Sent(Network.GetPeer(info.sender.id).sent, ConsoleManager.Instance, "AppendServerLog", sent).Select(s => s.ReadString()).ToList();

            // Only an admin's command sets friendlyfire to 0. From chat it runs without the RCON
            // log line or a reply.
            Assert.Equal(!admin, lobby.Game.ServerConfig.FriendlyFire);
            Assert.Equal(admin && channel == "rcon", logged.Contains($"RCON EXECUTE Bob({Lobby.Bob}): friendlyfire 0"));
            if (channel == "rcon" && admin) Assert.Contains("SVR>>Set friendlyfire to 0", Assert.Single(replies));
            else Assert.Empty(replies);
            if (!admin) Assert.Empty(logged);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ServerStatusIsSentOnlyToAdmins(bool admin)
    {
        using (var lobby = new Lobby(true, Lobby.AdminIf(admin)))
        {
            lobby.MarkHosting();
            var info = new NetworkMessageInfo(lobby.Admitted());
            // crpcl 1 turns on the RPC dump. The flush right after empties what was already
            // recorded.
            lobby.Server.Run("crpcl 1");
            HNetworkManager.Instance.FlushRPCDump();

            Peer.Send(info.sender, lobby.Game, "GetServerStatus");
            // Taken after the request is sent but before the flush, so the dump of the reply falls
            // after it.
            int start = lobby.Server.Log.Count;
            HNetworkManager.Instance.FlushRPCDump();

            Assert.Equal(admin, lobby.Server.Log.Skip(start).Any(l => l.StartsWith("RPC dump:") && l.Contains(" ServerStatus")));
        }
    }

    [Fact]
    public void SteamListingTakesNameMaxPlayersAndCountsWhileHosting()
    {
        using (var lobby = new Lobby(true, "maxplayers 40"))
        {
            lobby.MarkHosting();
            lobby.Admitted();
            lobby.Server.Run("servername Listed Server");

            Assert.Equal("Listed Server", SteamGameServer.ServerName);
            Assert.Equal(40, SteamGameServer.MaxPlayerCount);
            // rpmc is the current player count and queuesize the queue length.
            Assert.Equal("1", SteamGameServer.KeyValues["rpmc"]);
            Assert.Equal("0", SteamGameServer.KeyValues["queuesize"]);
            Assert.Equal("Bob", SteamGameServer.UserData[new CSteamID(Lobby.Bob)]);
            Assert.Equal("Listed Server", ConfigurationManager.GetString("GameName"));
            // servername stores GameName in the configuration, which outlives the server, so it is
            // removed here.
            ConfigurationManager.DeleteKey("GameName");
        }
    }

    [Fact]
    public void ClosedTimelockRefusesJoinsAndIsShownInTheListedName()
    {
        int h = DateTime.Now.Hour;
        // The window opens two hours from now and closes at the current hour, so the current hour
        // is outside it. % 24 wraps past midnight.
        using (var lobby = new Lobby(true, $"timelock {(h + 2) % 24} {h}"))
        {
            lobby.MarkHosting();
            lobby.Server.Run("servername Locked");
            Assert.StartsWith("Locked [TIMELOCK] Opens In: ", SteamGameServer.ServerName);

            var player = lobby.Connect();
            lobby.Server.Frames(2);
            Assert.False(player.isConnected);
            Assert.Null(lobby.Game.GetSession(player));
            ConfigurationManager.DeleteKey("GameName");
        }
    }

    [Fact]
    public void BanKicksTheConnectedPlayer()
    {
        System.IO.File.Delete("banlist.txt");
        try
        {
            using (var lobby = new Lobby())
            {
                lobby.MarkHosting();
                var player = lobby.Admitted();
                Assert.Contains($"User banned {Lobby.Bob}", lobby.Server.Run($"ban {Lobby.Bob}"));
                lobby.Server.Frames(30);
                Assert.NotNull(lobby.Kick("Banned from server"));
                Assert.False(player.isConnected);
            }
        }
        finally { System.IO.File.Delete("banlist.txt"); }
    }

    [Fact]
    public void QuitWhileHostingKicksEveryPlayerWithServerRestartingThenQuits()
    {
        using (var lobby = new Lobby())
        {
            lobby.MarkHosting();
            var first = lobby.Admitted();
            var second = lobby.Admitted(Lobby.Bob + 1);
            lobby.Server.Run("quit");
            lobby.Server.Frames(60);

            Assert.False(first.isConnected || second.isConnected);
            // Both players joined under the default name "Bob", so both kicks log the same text.
            Assert.Equal(2, lobby.Server.Log.Count(l => l.StartsWith("Kicked player Bob(10.0.0.5) for Server Restarting")));
            Assert.True(Application._quitRequested);
        }
    }

    [Theory]
    [InlineData(new string[0], 0u, 12881, null)]
    [InlineData(new[] { "bindip 10.1.2.3", "queryport 12999", "serveraccounttoken tok1" }, 0x0A010203u, 12999, "tok1")]
    public void SteamGameServerStartsOnBoundIpQueryPortAndTokenOrAnonymous(string[] commands, uint ip, int queryPort, string token)
    {
        using (var lobby = new Lobby(true, commands))
        {
            Assert.Equal(ip, GameServer.IP);
            Assert.Equal(queryPort, GameServer.QueryPort);
            Assert.Equal(token, SteamGameServer.LogOnToken);
            Assert.True(SteamGameServer.BLoggedOn());
        }
    }
}
