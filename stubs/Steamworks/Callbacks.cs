// Stand-in for Steamworks.NET Callback<T>/CallResult<T> (Steam service): a real dispatch registry; queued results
// reach the registered handlers when SteamAPI.RunCallbacks (client) or GameServer.RunCallbacks (server) runs.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	internal static class CallbackDispatcher
	{
		private static readonly object _lock = new object();
		private static readonly List<ICallbackBase> _client = new List<ICallbackBase>();
		private static readonly List<ICallbackBase> _server = new List<ICallbackBase>();
		private static readonly Queue<object> _pendingClient = new Queue<object>();
		private static readonly Queue<object> _pendingServer = new Queue<object>();
		private static readonly Dictionary<ulong, object> _callResults = new Dictionary<ulong, object>();
		private static readonly List<ICallResultBase> _waiting = new List<ICallResultBase>();
		private static ulong _nextCall = 1;

		internal interface ICallbackBase { void Dispatch(object payload); Type PayloadType { get; } }
		internal interface ICallResultBase { ulong Call { get; } void Complete(object payload, bool ioFailure); }

		internal static void Register(ICallbackBase cb, bool gameServer)
		{
			lock (_lock) { (gameServer ? _server : _client).Add(cb); }
		}

		internal static void Post(object payload, bool gameServer)
		{
			lock (_lock) { (gameServer ? _pendingServer : _pendingClient).Enqueue(payload); }
		}

		internal static SteamAPICall_t PostCallResult(object payload)
		{
			lock (_lock)
			{
				var call = new SteamAPICall_t(_nextCall++);
				_callResults[call.m_SteamAPICall] = payload;
				return call;
			}
		}

		internal static void Wait(ICallResultBase cr)
		{
			lock (_lock) { if (!_waiting.Contains(cr)) _waiting.Add(cr); }
		}

		internal static void Run(bool gameServer)
		{
			var payloads = new List<object>();
			var handlers = new List<ICallbackBase>();
			var done = new List<KeyValuePair<ICallResultBase, object>>();
			lock (_lock)
			{
				var q = gameServer ? _pendingServer : _pendingClient;
				while (q.Count > 0) payloads.Add(q.Dequeue());
				handlers.AddRange(gameServer ? _server : _client);
				for (int i = _waiting.Count - 1; i >= 0; i--)
				{
					object result;
					if (_callResults.TryGetValue(_waiting[i].Call, out result))
					{
						_callResults.Remove(_waiting[i].Call);
						done.Add(new KeyValuePair<ICallResultBase, object>(_waiting[i], result));
						_waiting.RemoveAt(i);
					}
				}
			}
			foreach (var payload in payloads)
			{
				var action = payload as Action;
				if (action != null) { action(); continue; }
				foreach (var h in handlers)
				{
					if (h.PayloadType == payload.GetType()) h.Dispatch(payload);
				}
			}
			// ioFailure is always false in this stub, whereas Steam reports true when the call
			// failed for an I/O reason.
			foreach (var d in done) d.Key.Complete(d.Value, false);
		}

		internal static void Reset(bool gameServer)
		{
			lock (_lock) { (gameServer ? _pendingServer : _pendingClient).Clear(); }
		}

		// Tests: forget every handler and pending result, as a new process would.
		internal static void Clear()
		{
			lock (_lock)
			{
				_client.Clear(); _server.Clear(); _pendingClient.Clear(); _pendingServer.Clear();
				_callResults.Clear(); _waiting.Clear();
			}
		}
	}

	public sealed class Callback<T> : CallbackDispatcher.ICallbackBase
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate _func;

		private Callback(DispatchDelegate func, bool gameServer)
		{
			_func = func;
			CallbackDispatcher.Register(this, gameServer);
		}

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func, false); }
		public static Callback<T> CreateGameServer(DispatchDelegate func) { return new Callback<T>(func, true); }

		Type CallbackDispatcher.ICallbackBase.PayloadType { get { return typeof(T); } }
		void CallbackDispatcher.ICallbackBase.Dispatch(object payload) { _func?.Invoke((T)payload); }
	}

	public sealed class CallResult<T> : CallbackDispatcher.ICallResultBase
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate _func;
		private SteamAPICall_t _call;

		private CallResult(APIDispatchDelegate func) { _func = func; }

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) _func = func;
			_call = hAPICall;
			CallbackDispatcher.Wait(this);
		}

		ulong CallbackDispatcher.ICallResultBase.Call { get { return _call.m_SteamAPICall; } }
		void CallbackDispatcher.ICallResultBase.Complete(object payload, bool ioFailure) { _func?.Invoke((T)payload, ioFailure); }
	}
}
