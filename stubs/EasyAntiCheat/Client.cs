// Stand-in for the EasyAntiCheat client SDK (anti-cheat service): the runtime is never active, so callers skip it;
// the event-argument types keep what is set on them.
using System;

namespace EasyAntiCheat.Client
{
	public enum LoadResult
	{
		Success,
		Failure,
	}

	public enum StateChangeType
	{
		GameIntegrityViolation,
	}

	public class StateChangedEventArgs : EventArgs
	{
		public StateChangeType Type { get; set; }
		public string Message { get; set; }
	}

	public class LoadCompletedEventArgs : EventArgs
	{
		public LoadResult Status { get; set; }
		public string Message { get; set; }
	}

	public class LoadProgressEventArgs : EventArgs
	{
		public float Progress { get; set; }
	}
}

namespace EasyAntiCheat.Client.Hydra
{
	public static class Runtime
	{
		public static bool IsActive() { return false; }

		public static void Initialize(EventHandler<StateChangedEventArgs> stateChanged, EventHandler<LoadCompletedEventArgs> loadCompleted, EventHandler<LoadProgressEventArgs> loadProgress) { }

		public static void PollStatus() { }

		public static bool PopNetworkMessage(out byte[] message, out int length)
		{
			message = null;
			length = 0;
			return false;
		}

		public static void PushNetworkMessage(byte[] message, short length) { }
		public static void ConnectionReset() { }
		public static void Release() { }
	}
}
