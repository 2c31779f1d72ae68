// Stand-in for the EasyAntiCheat server SDK (anti-cheat service): EasyAntiCheatServer<T> is a no-op holder that
// has no messages and sends no status updates; Log writes nothing and keeps its level.
using System;
using System.IO;

namespace EasyAntiCheat.Server
{
	public enum ClientStatus
	{
		ClientAuthenticatedLocal,
		ConnectionFailed,
	}

	public class ClientStatusUpdate<T>
	{
		public T Client { get; set; }
		public ClientStatus Status { get; set; }
		public string Message { get; set; }
		public bool RequiresKick { get; set; }
	}

	public class EasyAntiCheatServer<T> : IDisposable
	{
		public EasyAntiCheatServer(Action<ClientStatusUpdate<T>> clientStatusHandler, int clientStatusTimeout, string serverName) { }

		public void HandleClientUpdates() { }

		public bool PopNetworkMessage(out T client, out byte[] message, out int length)
		{
			client = default(T);
			message = null;
			length = 0;
			return false;
		}

		public void PushNetworkMessage(T client, byte[] message, short length) { }
		public void RegisterClient(T client, string playerGuid, string ipAddress, string ownerGuid) { }
		public void UnregisterClient(T client) { }
		public void Dispose() { }
	}
}

namespace EasyAntiCheat.Server.Hydra
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
	}

	public static class Log
	{
		public static LogLevel Level { get; set; }

		public static void SetOut(TextWriter writer) { }
	}
}
