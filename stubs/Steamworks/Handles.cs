// Stand-in for Steamworks.NET handle and id structs (Steam service): plain value wrappers with equality; AppId_t and
// the UGC handles, which src only passes along, hold nothing.
using System;

namespace Steamworks
{
	public struct AppId_t
	{
		/// <summary>
		/// The value is dropped in this stub, whereas Steamworks.NET keeps it in m_AppId.
		/// </summary>
		public AppId_t(uint value) { }
	}

	public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
	{
		public ulong m_PublishedFileId;
		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
		public bool Equals(PublishedFileId_t other) { return m_PublishedFileId == other.m_PublishedFileId; }
		public override bool Equals(object obj) { return obj is PublishedFileId_t other && Equals(other); }
		public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
		public override string ToString() { return m_PublishedFileId.ToString(); }
		public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y) { return x.m_PublishedFileId == y.m_PublishedFileId; }
		public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y) { return !(x == y); }
	}

	public struct UGCUpdateHandle_t
	{
	}

	public struct UGCQueryHandle_t
	{
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct HAuthTicket : IEquatable<HAuthTicket>
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);
		public uint m_HAuthTicket;
		public HAuthTicket(uint value) { m_HAuthTicket = value; }
		public bool Equals(HAuthTicket other) { return m_HAuthTicket == other.m_HAuthTicket; }
		public override bool Equals(object obj) { return obj is HAuthTicket other && Equals(other); }
		public override int GetHashCode() { return m_HAuthTicket.GetHashCode(); }
		public override string ToString() { return m_HAuthTicket.ToString(); }
		public static bool operator ==(HAuthTicket x, HAuthTicket y) { return x.m_HAuthTicket == y.m_HAuthTicket; }
		public static bool operator !=(HAuthTicket x, HAuthTicket y) { return !(x == y); }
	}

	public struct HServerListRequest : IEquatable<HServerListRequest>
	{
		public static readonly HServerListRequest Invalid = new HServerListRequest(IntPtr.Zero);
		public IntPtr m_HServerListRequest;
		public HServerListRequest(IntPtr value) { m_HServerListRequest = value; }
		public bool Equals(HServerListRequest other) { return m_HServerListRequest == other.m_HServerListRequest; }
		public override bool Equals(object obj) { return obj is HServerListRequest other && Equals(other); }
		public override int GetHashCode() { return m_HServerListRequest.GetHashCode(); }
		public static bool operator ==(HServerListRequest x, HServerListRequest y) { return x.m_HServerListRequest == y.m_HServerListRequest; }
		public static bool operator !=(HServerListRequest x, HServerListRequest y) { return !(x == y); }
	}

	public struct HServerQuery : IEquatable<HServerQuery>
	{
		public static readonly HServerQuery Invalid = new HServerQuery(-1);
		public int m_HServerQuery;
		public HServerQuery(int value) { m_HServerQuery = value; }
		public bool Equals(HServerQuery other) { return m_HServerQuery == other.m_HServerQuery; }
		public override bool Equals(object obj) { return obj is HServerQuery other && Equals(other); }
		public override int GetHashCode() { return m_HServerQuery.GetHashCode(); }
		public static bool operator ==(HServerQuery x, HServerQuery y) { return x.m_HServerQuery == y.m_HServerQuery; }
		public static bool operator !=(HServerQuery x, HServerQuery y) { return !(x == y); }
	}

	public struct servernetadr_t
	{
		private ushort m_usConnectionPort;
		private ushort m_usQueryPort;
		private uint m_unIP;

		public uint GetIP() { return m_unIP; }
		public ushort GetQueryPort() { return m_usQueryPort; }

		public string GetConnectionAddressString()
		{
			return string.Format("{0}.{1}.{2}.{3}:{4}", m_unIP >> 24, (m_unIP >> 16) & 0xFF, (m_unIP >> 8) & 0xFF, m_unIP & 0xFF, m_usConnectionPort);
		}
	}

	public class gameserveritem_t
	{
		public servernetadr_t m_NetAdr;
		public int m_nPlayers;
		public int m_nMaxPlayers;
		public bool m_bPassword;
		public CSteamID m_steamID;
		public int m_nPing;
		public int m_nServerVersion;
		private string m_szServerName = string.Empty;
		private string m_szMap = string.Empty;

		/// <summary>
		/// Name and map are always empty in this stub, whereas Steamworks.NET decodes them from the
		/// server's reply.
		/// </summary>
		public string GetServerName() { return m_szServerName; }
		public string GetMap() { return m_szMap; }
	}

	public struct MatchMakingKeyValuePair_t
	{
		public string m_szKey;
		public string m_szValue;
	}

	public struct SteamUGCDetails_t
	{
		public EResult m_eResult;
	}
}
