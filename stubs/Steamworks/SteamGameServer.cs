// Stand-in for Steamworks.NET SteamGameServer (Steam server listing and ticket auth): setters keep their values;
// BeginAuthSession accepts the ticket and queues a ValidateAuthTicketResponse_t for GameServer.RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamGameServer
	{
		internal static string Product, ModDir, GameDescription, ServerName, MapName, LogOnToken;
		internal static bool DedicatedServer, LoggedOn, HeartbeatsEnabled, PasswordProtected;
		internal static int MaxPlayerCount;
		internal static readonly Dictionary<string, string> KeyValues = new Dictionary<string, string>();
		internal static readonly Dictionary<CSteamID, string> UserData = new Dictionary<CSteamID, string>();
		internal static readonly HashSet<CSteamID> AuthSessions = new HashSet<CSteamID>();
		private static uint _nextTicket = 1;

		internal static void Reset()
		{
			LoggedOn = false;
			HeartbeatsEnabled = false;
			lock (AuthSessions) AuthSessions.Clear();
		}

		public static void SetProduct(string pszProduct) { Product = pszProduct; }
		public static void SetModDir(string pszModDir) { ModDir = pszModDir; }
		public static void SetGameDescription(string pszGameDescription) { GameDescription = pszGameDescription; }
		public static void SetDedicatedServer(bool bDedicated) { DedicatedServer = bDedicated; }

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

		public static void EnableHeartbeats(bool bActive) { HeartbeatsEnabled = bActive; }
		public static void ForceHeartbeat() { }
		public static void SetMaxPlayerCount(int cPlayersMax) { MaxPlayerCount = cPlayersMax; }
		public static void SetPasswordProtected(bool bPasswordProtected) { PasswordProtected = bPasswordProtected; }
		public static void SetServerName(string pszServerName) { ServerName = pszServerName; }
		public static void SetMapName(string pszMapName) { MapName = pszMapName; }
		public static void SetKeyValue(string pKey, string pValue) { lock (KeyValues) KeyValues[pKey] = pValue; }

		public static bool BUpdateUserData(CSteamID steamIDUser, string pchPlayerName, uint uScore)
		{
			lock (UserData) UserData[steamIDUser] = pchPlayerName;
			return true;
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			lock (AuthSessions)
			{
				if (!AuthSessions.Add(steamID))
				{
					return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
				}
			}
			CallbackDispatcher.Post(new ValidateAuthTicketResponse_t
			{
				m_SteamID = steamID,
				m_OwnerSteamID = steamID,
				m_eAuthSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseOK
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
		// The ticket carries the owner's id; there is no signing service behind it.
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
