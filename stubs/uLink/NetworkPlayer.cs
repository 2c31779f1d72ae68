// Stand-in for uLink.NetworkPlayer (uLink networking library): a value naming one peer (server = id 0, unassigned = id -1,
// which is also default(NetworkPlayer)); what is known about the peer lives in Network's peer table.
using System;

namespace uLink
{
	/// <summary>
	/// Properties other than id and isServer read Network's peer table and give defaults for an
	/// unknown id; setting localData creates that id's entry.
	/// </summary>
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		private readonly int _idPlusOne;

		internal NetworkPlayer(int id) { _idPlusOne = id + 1; }

		public static NetworkPlayer server => new NetworkPlayer(0);
		public static NetworkPlayer unassigned => new NetworkPlayer(-1);

		public int id => _idPlusOne - 1;
		public bool isServer => id == 0;
		public bool isConnected => Network.GetPeer(id)?.connected ?? false;
		public string ipAddress => Network.GetPeer(id)?.ipAddress ?? "";
		public string externalIP => ipAddress;
		public int averagePing => Network.GetLastPing(this);
		public NetworkStatistics statistics => Network.GetStatistics(this);
		public BitStream loginData => Network.GetPeer(id)?.loginData ?? new BitStream(false);

		public object localData
		{
			get { return Network.GetPeer(id)?.localData; }
			set { Network.GetPeer(id, true).localData = value; }
		}

		public void SetLocalData(object data) { localData = data; }

		public bool Equals(NetworkPlayer other) => _idPlusOne == other._idPlusOne;
		public override bool Equals(object obj) => obj is NetworkPlayer other && Equals(other);
		public override int GetHashCode() => _idPlusOne;
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a._idPlusOne == b._idPlusOne;
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a._idPlusOne != b._idPlusOne;
		public override string ToString() => id.ToString();
	}
}
