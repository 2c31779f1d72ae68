// Stand-in for Steamworks.NET SteamAPI/GameServer/SteamClient (Steam service). Launching through Steam and the client's
// sign-in are licence checks: RestartAppIfNecessary asks for a relaunch through Steam unless a test's own call sets
// LaunchedBySteam, and Init fails (no Steam client runs here). The game server starts, and RunCallbacks drains the
// stand-in's callback queue.
namespace Steamworks
{
	public static class SteamAPI
	{
		// Licence check: only a test's own call sets it.
		internal static bool LaunchedBySteam;

		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return !LaunchedBySteam; }

		public static bool Init() { return false; }

		public static void RunCallbacks() { CallbackDispatcher.Run(false); }

		public static void Shutdown() { CallbackDispatcher.Reset(false); }
	}

	public static class GameServer
	{
		internal static uint IP;
		internal static ushort QueryPort;

		public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
		{
			IP = unIP;
			QueryPort = usQueryPort;
			return true;
		}

		public static void RunCallbacks() { CallbackDispatcher.Run(true); }

		public static void Shutdown()
		{
			SteamGameServer.Reset();
			CallbackDispatcher.Reset(true);
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class SteamGameServerUtils
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}
}
