using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A per-type registry of live behaviours keyed by their Transform, so a hit or found transform
/// resolves to its component without GetComponent. An instance is registered when it wakes or is
/// enabled, and removed when destroyed.
/// The network hooks are sent by name (SendMessage "OnNetInstantiate"/"OnNetDestroy") when the
/// object is spawned or despawned; OnNetInstantiate runs NetworkStart, where subclasses reset
/// their per-spawn state.
/// </summary>
[SDKScript(NoMethods = true)]
public class RefTrackedBehavior<T> : HurtMonoBehavior where T : MonoBehaviour
{
	private static readonly Dictionary<Transform, T> _instances = new Dictionary<Transform, T>();

	[System.NonSerialized]
	private Transform _trackedTransform;

	// Each tracked type reports its live count to the console's leak dump.
	static RefTrackedBehavior()
	{
		LeakTracker.RegisteredLeakers[typeof(T)] = () => _instances.Count.ToString();
	}

	public static T GetByTransform(Transform trans)
	{
		T result;
		if (trans == null || !_instances.TryGetValue(trans, out result))
		{
			return null;
		}
		return result;
	}

	public static Dictionary<Transform, T>.Enumerator GetEnumerator()
	{
		return _instances.GetEnumerator();
	}

	public static T GetRandomInstance()
	{
		if (_instances.Count == 0)
		{
			return null;
		}
		int index = Random.Range(0, _instances.Count);
		foreach (var pair in _instances)
		{
			if (index-- == 0)
			{
				return pair.Value;
			}
		}
		return null;
	}

	public static int GetObjectCount()
	{
		return _instances.Count;
	}

	private void Register()
	{
		T self = this as T;
		if (self == null || _trackedTransform != null)
		{
			return;
		}
		_trackedTransform = transform;
		_instances[_trackedTransform] = self;
	}

	private void Awake()
	{
		Register();
	}

	protected virtual void OnEnable()
	{
		Register();
	}

	protected virtual void OnDestroy()
	{
		// Removed only while the entry is still this one, so another component of the same type
		// on the transform keeps its registration.
		T current;
		if (!ReferenceEquals(_trackedTransform, null) && _instances.TryGetValue(_trackedTransform, out current) && ReferenceEquals(current, this))
		{
			_instances.Remove(_trackedTransform);
		}
		_trackedTransform = null;
	}

	protected virtual void OnNetInstantiate()
	{
		NetworkStart();
	}

	protected virtual void NetworkStart()
	{
	}

	protected virtual void OnNetDestroy()
	{
	}
}
