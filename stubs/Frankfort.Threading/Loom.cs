// Stand-in for Frankfort.Threading Loom (threading helper): starts real background threads and queues work back
// onto the main thread; a hidden Loom component, updated by the engine loop, runs the queue each frame.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
	public delegate void ThreadDispatchDelegateArg(object arg);

	public class Loom : MonoBehaviour
	{
		private static readonly object _lock = new object();
		private static readonly Queue<Action> _queue = new Queue<Action>();
		private static Loom _instance;
		private static int _mainThreadId = -1;

		private static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; } }

		// Called from the main thread (StartSingleThread or a main-thread dispatch) so the component is made there.
		private static void EnsureInstance()
		{
			if (_mainThreadId < 0)
			{
				_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			}
			if (!IsMainThread || _instance != null)
			{
				return;
			}
			var go = new GameObject("Loom");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<Loom>();
		}

		public static Thread StartSingleThread(ThreadStart targetMethod, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal, bool safeMode = true)
		{
			EnsureInstance();
			ThreadStart body = targetMethod;
			if (safeMode)
			{
				body = () =>
				{
					try { targetMethod(); }
					catch (ThreadAbortException) { }
					catch (Exception e) { DispatchToMainThread(() => Debug.LogException(e)); }
				};
			}
			var thread = new Thread(body) { Priority = priority, IsBackground = true, Name = "Loom" };
			thread.Start();
			return thread;
		}

		public static void DispatchToMainThread(Action dispatchCall, bool waitForExecution = false, bool safeMode = true)
		{
			if (dispatchCall == null)
			{
				return;
			}
			if (_mainThreadId < 0 || IsMainThread)
			{
				EnsureInstance();
				if (waitForExecution)
				{
					Run(dispatchCall, safeMode);
					return;
				}
			}
			if (!waitForExecution)
			{
				lock (_lock) _queue.Enqueue(() => Run(dispatchCall, safeMode));
				return;
			}
			using (var done = new ManualResetEventSlim(false))
			{
				lock (_lock) _queue.Enqueue(() => { try { Run(dispatchCall, safeMode); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public static void DispatchToMainThread(ThreadDispatchDelegateArg dispatchCall, object dispatchArgument, bool waitForExecution = false, bool safeMode = true)
		{
			if (dispatchCall == null)
			{
				return;
			}
			DispatchToMainThread(() => dispatchCall(dispatchArgument), waitForExecution, safeMode);
		}

		private static void Run(Action call, bool safeMode)
		{
			if (!safeMode)
			{
				call();
				return;
			}
			try { call(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// Runs everything queued so far; work queued while running waits for the next frame.
		internal static void DrainQueue()
		{
			List<Action> pending;
			lock (_lock)
			{
				if (_queue.Count == 0) return;
				pending = new List<Action>(_queue);
				_queue.Clear();
			}
			foreach (var call in pending)
			{
				call();
			}
		}

		private void Update()
		{
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			DrainQueue();
		}

		private void OnDestroy()
		{
			if (_instance == this) _instance = null;
		}
	}
}
