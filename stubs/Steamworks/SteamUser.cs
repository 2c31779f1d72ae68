// Stand-in for Steamworks.NET SteamUser/SteamFriends (Steam sign-in service). Client sign-in is a licence check and no
// Steam client runs here: there is no signed-in account, so the id is nil, no ticket is issued, the name is empty and
// rich presence is not set.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(); }

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }

		public static bool SetRichPresence(string pchKey, string pchValue) { return false; }

		public static void ClearRichPresence() { }
	}
}
