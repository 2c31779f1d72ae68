// Stand-in for uLink.IULinkCoreCallback and the event types it passes (uLink networking library): the handlers that
// Network calls on the game (set as Network.coreCallback); the event types are those the game's handlers take.
using System.Net;

namespace uLink
{
	public interface IULinkCoreCallback
	{
		void uLink_OnServerInitialized();
		void uLink_OnServerUninitialized();
		void uLink_OnDisconnectedFromServer(NetworkDisconnection mode);
		void uLink_OnFailedToConnect(NetworkConnectionError error);
		void uLink_OnPlayerConnected(NetworkPlayer player);
		void uLink_OnPlayerDisconnected(NetworkPlayer player);
		void ReportFrameEnded();
	}

	public class NetworkBufferedRPC { }

	public class NetworkPlayerApproval { }

	public class NetworkStartEvent { }

	public class NetworkEndPoint
	{
		public IPAddress ipAddress { get; }
		public int port { get; }

		public NetworkEndPoint(IPAddress ipAddress, int port)
		{
			this.ipAddress = ipAddress;
			this.port = port;
		}
	}
}
