// Stand-in for Steamworks.NET SteamAPI/GameServer/SteamClient (Steam service): initialisation succeeds without a
// Steam client, no restart is requested, and RunCallbacks drains the stand-in's callback queue.
namespace Steamworks
{
	public static class SteamAPI
	{
		internal static bool Initialized;

		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		public static bool Init()
		{
			Initialized = true;
			return true;
		}

		public static void RunCallbacks() { CallbackDispatcher.Run(false); }

		public static void Shutdown()
		{
			Initialized = false;
			CallbackDispatcher.Reset(false);
		}
	}

	public static class GameServer
	{
		internal static bool Initialized;
		internal static uint IP;
		internal static ushort GamePort;
		internal static ushort QueryPort;
		internal static EServerMode ServerMode;
		internal static string Version;

		public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
		{
			IP = unIP;
			GamePort = usGamePort;
			QueryPort = usQueryPort;
			ServerMode = eServerMode;
			Version = pchVersionString;
			Initialized = true;
			return true;
		}

		public static void RunCallbacks() { CallbackDispatcher.Run(true); }

		public static void Shutdown()
		{
			Initialized = false;
			SteamGameServer.Reset();
			CallbackDispatcher.Reset(true);
		}
	}

	public static class SteamClient
	{
		internal static SteamAPIWarningMessageHook_t WarningHook;
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { WarningHook = pFunction; }
	}

	public static class SteamGameServerUtils
	{
		internal static SteamAPIWarningMessageHook_t WarningHook;
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { WarningHook = pFunction; }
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
