// Stand-in for UnityEngine.Events (Unity engine API): UnityAction delegates and UnityEvent listener lists that really invoke their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	/// <summary>Listener list shared by the UnityEvent variants; invokes a snapshot so listeners may change the list.</summary>
	[Serializable]
	public abstract class UnityEventBase<TDelegate> : UnityEventBase where TDelegate : Delegate
	{
		private readonly List<TDelegate> _listeners = new List<TDelegate>();
		public void AddListener(TDelegate call) { if (call != null) _listeners.Add(call); }
		public void RemoveListener(TDelegate call) { _listeners.Remove(call); }
		public override void RemoveAllListeners() { _listeners.Clear(); }
		protected TDelegate[] Snapshot() { return _listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase<UnityAction>
	{
		public void Invoke() { foreach (var l in Snapshot()) l(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
	{
		public void Invoke(T0 arg0) { foreach (var l in Snapshot()) l(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
	{
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
	{
	}
}
