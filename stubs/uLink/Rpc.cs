// Stand-in for uLink's RPC attribute, RPCMode and NetworkMessageInfo (uLink networking library): marks RPC methods,
// names the receivers of a call, and tells a received call's sender and send time.
using System;

namespace uLink
{
	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	public enum RPCMode
	{
		Server, Others, OthersBuffered, All, AllBuffered, Owner, OthersExceptOwner, OthersExceptOwnerBuffered,
		AllExceptOwner, OthersExceptProxies, OthersGroup, Auth, Unbuffered
	}

	public class NetworkMessageInfo
	{
		public NetworkPlayer sender { get; }
		/// <summary>The server time (NetworkTime.serverTime) at which the message was sent.</summary>
		public double rawServerTimestamp { get; }

		public NetworkMessageInfo(NetworkPlayer sender) : this(sender, NetworkTime.serverTime) { }

		internal NetworkMessageInfo(NetworkPlayer sender, double rawServerTimestamp)
		{
			this.sender = sender;
			this.rawServerTimestamp = rawServerTimestamp;
		}
	}
}
