// Stand-in for uLink.IULinkCoreCallback (uLink networking library): the handlers Network calls on the game (set as
// Network.coreCallback). The other types here only fill the parameters of game methods no stand-in calls (GameManager's
// other uLink_ handlers, and OnDDOSAttackerDetected, whose end point keeps only its address).
using System.Net;

namespace uLink
{
	public interface IULinkCoreCallback
	{
		void uLink_OnServerInitialized();
		void uLink_OnServerUninitialized();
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

		public NetworkEndPoint(IPAddress ipAddress, int port)
		{
			this.ipAddress = ipAddress;
		}
	}
}
