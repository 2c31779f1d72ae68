// Stand-in for Steamworks.NET SteamGameServer (Steam server listing and ticket auth): nothing is listed; the server
// name, player limit, key/values, each player's name (BUpdateUserData) and the log-on token are kept, the other setters
// keep nothing. A token log-on and the server's own ticket are plain: LogOn takes any token and queues
// SteamServersConnected_t, and GetAuthSessionTicket's ticket carries the nil id, unsigned. A joining player's ticket and
// licence are licence checks: BeginAuthSession refuses a ticket that does not carry the player's SteamID, and the
// ValidateAuthTicketResponse_t it queues for GameServer.RunCallbacks refuses the licence unless a test's own call names
// its owner in LicenceOwners.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamGameServer
	{
		internal static string ServerName, LogOnToken;
		internal static bool LoggedOn;
		internal static int MaxPlayerCount;
		internal static readonly Dictionary<string, string> KeyValues = new Dictionary<string, string>();
		internal static readonly Dictionary<CSteamID, string> UserData = new Dictionary<CSteamID, string>();
		internal static readonly HashSet<CSteamID> AuthSessions = new HashSet<CSteamID>();
		// Licence check: who owns each player's licence, as only a test's own call names it; a player not named here,
		// or named with the nil id as owner, holds none.
		internal static readonly Dictionary<CSteamID, CSteamID> LicenceOwners = new Dictionary<CSteamID, CSteamID>();
		private static uint _nextTicket = 1;

		internal static void Reset()
		{
			LoggedOn = false;
			lock (AuthSessions) AuthSessions.Clear();
		}

		public static void SetProduct(string pszProduct) { }
		public static void SetModDir(string pszModDir) { }
		public static void SetGameDescription(string pszGameDescription) { }
		public static void SetDedicatedServer(bool bDedicated) { }

		public static void LogOn(string pszToken)
		{
			LogOnToken = pszToken;
			LoggedOn = true;
			CallbackDispatcher.Post(new SteamServersConnected_t(), true);
		}

		public static void LogOnAnonymous() { LogOn(null); }

		public static void LogOff()
		{
			if (LoggedOn) CallbackDispatcher.Post(new SteamServersDisconnected_t { m_eResult = EResult.k_EResultOK }, true);
			LoggedOn = false;
		}

		public static bool BLoggedOn() { return LoggedOn; }

		public static void EnableHeartbeats(bool bActive) { }
		public static void ForceHeartbeat() { }
		public static void SetMaxPlayerCount(int cPlayersMax) { MaxPlayerCount = cPlayersMax; }
		public static void SetPasswordProtected(bool bPasswordProtected) { }
		public static void SetServerName(string pszServerName) { ServerName = pszServerName; }
		public static void SetMapName(string pszMapName) { }
		public static void SetKeyValue(string pKey, string pValue) { lock (KeyValues) KeyValues[pKey] = pValue; }

		public static bool BUpdateUserData(CSteamID steamIDUser, string pchPlayerName, uint uScore)
		{
			lock (UserData) UserData[steamIDUser] = pchPlayerName;
			return true;
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			if (!AuthTicketWriter.Carries(pAuthTicket, cbAuthTicket, steamID))
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
			}
			lock (AuthSessions)
			{
				if (!AuthSessions.Add(steamID))
				{
					return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
				}
			}
			CSteamID owner;
			bool licensed = LicenceOwners.TryGetValue(steamID, out owner) && owner.m_SteamID != 0;
			CallbackDispatcher.Post(new ValidateAuthTicketResponse_t
			{
				m_SteamID = steamID,
				m_OwnerSteamID = licensed ? owner : steamID,
				m_eAuthSessionResponse = licensed ? EAuthSessionResponse.k_EAuthSessionResponseOK : EAuthSessionResponse.k_EAuthSessionResponseNoLicenseOrExpired
			}, true);
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
		}

		public static void EndAuthSession(CSteamID steamID)
		{
			lock (AuthSessions) AuthSessions.Remove(steamID);
		}

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			return AuthTicketWriter.Write(new CSteamID(), pTicket, cbMaxTicket, out pcbTicket, ref _nextTicket, true);
		}
	}

	internal static class AuthTicketWriter
	{
		// A ticket carries its owner's id in its first eight bytes; there is no signing service behind it.
		internal static bool Carries(byte[] ticket, int length, CSteamID steamID)
		{
			return ticket != null && length >= 8 && length <= ticket.Length && BitConverter.ToUInt64(ticket, 0) == steamID.m_SteamID;
		}

		internal static HAuthTicket Write(CSteamID owner, byte[] pTicket, int cbMaxTicket, out uint pcbTicket, ref uint next, bool gameServer)
		{
			byte[] id = BitConverter.GetBytes(owner.m_SteamID);
			int len = Math.Min(id.Length, Math.Min(cbMaxTicket, pTicket == null ? 0 : pTicket.Length));
			if (len > 0) Buffer.BlockCopy(id, 0, pTicket, 0, len);
			pcbTicket = (uint)len;
			var ticket = new HAuthTicket(next++);
			CallbackDispatcher.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = ticket, m_eResult = EResult.k_EResultOK }, gameServer);
			return ticket;
		}
	}
}
