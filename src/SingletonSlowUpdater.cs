using Hurtworld;
using UnityEngine;

/// <summary>
/// A singleton ticked by the LoadBalancer, the singleton counterpart of SlowUpdaterRefTracked:
/// registered from Start, unregistered on destroy, the IsRegistered flag keeping each a single call.
/// </summary>
[SDKScript(NoMethods = true)]
public class SingletonSlowUpdater<T> : Singleton<T>, ISlowUpdatable where T : MonoBehaviour
{
	public float ThinksPerSecond = 1f;

	[System.NonSerialized]
	public float ThinkCoefficient = 1f;

	private bool IsRegistered;

	public void TryRegister()
	{
		if (!IsRegistered)
		{
			LoadBalancer.Instance.RegisterItem(this);
			IsRegistered = true;
		}
	}

	public void TryUnRegister()
	{
		// During shutdown the balancer may already be gone, and then the flag stays set.
		if (IsRegistered && LoadBalancer.HasInstance())
		{
			LoadBalancer.Instance.DeRegisterItem(this);
			IsRegistered = false;
		}
	}

	public virtual void Start()
	{
		TryRegister();
	}

	public float GetThinksPerSecond()
	{
		return ThinksPerSecond * ThinkCoefficient;
	}

	public virtual float SlowUpdate(float tickSizes)
	{
		return 0f;
	}

	public MonoBehaviour GetBehavior()
	{
		return this;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		TryUnRegister();
	}
}
