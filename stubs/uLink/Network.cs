// Stand-in for uLink.Network (uLink networking library): the process's server/client state, its connections and the
// core callback. The transport is not rebuilt: InitializeServer only enters the server state, Connect fails with no
// peer to reach, and a message handed to SendBypassRPC for a connected player is only kept in that player's list of
// sent frames.
using System.Collections.Generic;
using System.Linq;

namespace uLink
{
	public class NetworkConfig
	{
		public int sendBufferSize;
		public bool allowInternalUnconnectedMessages = true;
		public float timeoutDelay;
		public string localIP;
	}

	public class NetworkStatistics
	{
		public double bytesSentPerSecond;
		public double bytesReceivedPerSecond;
		public long packetsReceived;
	}

	public enum NetworkConnectionError { NoError, ConnectionFailed, InvalidPassword, TooManyConnectedPlayers, ConnectionBanned }

	public enum NetworkDisconnection { Disconnected }

	public enum NetworkLogLevel { Off, Error, Warning, Debug }

	public static class NetworkLog
	{
		public static NetworkLogLevel minLevel = NetworkLogLevel.Error;
	}

	public static class Network
	{
		/// <summary>What this process knows about one connected player (the server itself is id 0).</summary>
		internal sealed class Peer
		{
			public bool connected;
			public string ipAddress = "";
			public BitStream loginData = new BitStream(false);
			public object localData;
			public int ping;
			public readonly NetworkStatistics statistics = new NetworkStatistics();
			/// <summary>Stand-in seam (no uLink counterpart): the frames handed to SendBypassRPC for this player, in order.</summary>
			public readonly List<(byte[] frame, bool isReliable)> sent = new List<(byte[] frame, bool isReliable)>();
		}

		private static readonly Dictionary<int, Peer> _peers = new Dictionary<int, Peer>();
		private static int _nextPlayerId = 1;

		public static bool isServer { get; internal set; }
		public static bool isClient { get; internal set; }
		public static NetworkConfig config { get; } = new NetworkConfig();
		static IULinkCoreCallback _coreCallback;
		public static IULinkCoreCallback coreCallback { get { return _coreCallback; } set { _coreCallback = value; NetworkFrameEnd.Ensure(); } }
		public static int maxConnections { get; private set; }
		public static NetworkPlayer player { get; private set; } = NetworkPlayer.unassigned;

		/// <summary>The connected players other than this process itself.</summary>
		public static NetworkPlayer[] connections =>
			_peers.Where(p => p.Value.connected && p.Key != player.id).Select(p => new NetworkPlayer(p.Key)).ToArray();

		internal static Peer GetPeer(int id, bool create = false)
		{
			if (!_peers.TryGetValue(id, out var peer) && create) _peers[id] = peer = new Peer();
			return peer;
		}

		public static NetworkConnectionError InitializeServer(int maxConnections, int listenPort)
		{
			Network.maxConnections = maxConnections;
			isServer = true;
			isClient = false;
			player = NetworkPlayer.server;
			var self = GetPeer(player.id, true);
			self.connected = true;
			self.ipAddress = config.localIP ?? "";
			coreCallback?.uLink_OnServerInitialized();
			return NetworkConnectionError.NoError;
		}

		/// <summary>There is no transport to reach the host with, so the attempt fails at once.</summary>
		public static NetworkConnectionError Connect(string host, int remotePort, string password, params object[] loginData)
		{
			coreCallback?.uLink_OnFailedToConnect(NetworkConnectionError.ConnectionFailed);
			return NetworkConnectionError.ConnectionFailed;
		}

		public static void Disconnect()
		{
			bool wasServer = isServer;
			foreach (var peer in _peers.Values) peer.connected = false;
			_peers.Clear();
			isServer = false;
			isClient = false;
			player = NetworkPlayer.unassigned;
			if (wasServer) coreCallback?.uLink_OnServerUninitialized();
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification, int timeout = 0)
		{
			var peer = GetPeer(target.id);
			if (peer == null || !peer.connected || target == player) return;
			peer.connected = false;
			if (isServer) coreCallback?.uLink_OnPlayerDisconnected(target);
			_peers.Remove(target.id);
		}

		/// <summary>Hands a message (its bytes from the start of the stream) to the transport for a connected target.</summary>
		public static void SendBypassRPC(NetworkPlayer target, BitStream stream, bool isReliable)
		{
			var peer = GetPeer(target.id);
			if (peer == null || !peer.connected) return;
			var frame = new byte[stream.ByteLength];
			System.Buffer.BlockCopy(stream._data, 0, frame, 0, frame.Length);
			peer.sent.Add((frame, isReliable));
		}

		public static NetworkStatistics GetStatistics(NetworkPlayer target)
		{
			return GetPeer(target.id)?.statistics ?? new NetworkStatistics();
		}

		public static int GetLastPing(NetworkPlayer target)
		{
			return GetPeer(target.id)?.ping ?? 0;
		}

		/// <summary>
		/// Stand-in seam (no uLink counterpart) for a host or test acting as the transport: a client connects to this
		/// server with the given login data (written with WriteObject, read back from player.loginData).
		/// </summary>
		internal static NetworkPlayer AcceptConnection(string ipAddress, params object[] loginData)
		{
			var newPlayer = new NetworkPlayer(_nextPlayerId++);
			var peer = GetPeer(newPlayer.id, true);
			peer.connected = true;
			peer.ipAddress = ipAddress ?? "";
			foreach (var item in loginData) peer.loginData.WriteObject(item);
			coreCallback?.uLink_OnPlayerConnected(newPlayer);
			return newPlayer;
		}
	}
}
