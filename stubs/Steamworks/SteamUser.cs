// Stand-in for Steamworks.NET SteamUser/SteamFriends (Steam sign-in service): a fixed local account id, tickets
// that carry that id, and rich-presence values kept as set.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUser
	{
		// First id of the individual-account range; there is no Steam sign-in behind this stand-in.
		internal static CSteamID LocalSteamID = new CSteamID(76561197960265729UL);
		private static uint _nextTicket = 1;

		public static CSteamID GetSteamID() { return LocalSteamID; }

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			return AuthTicketWriter.Write(LocalSteamID, pTicket, cbMaxTicket, out pcbTicket, ref _nextTicket, false);
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
	}

	public static class SteamFriends
	{
		internal static string PersonaName = "Player";
		internal static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();

		public static string GetPersonaName() { return PersonaName; }

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			RichPresence[pchKey] = pchValue;
			return true;
		}

		public static void ClearRichPresence() { RichPresence.Clear(); }
	}
}
