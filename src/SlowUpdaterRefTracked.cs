/*
 * Base behaviour that registers itself with the load balancer for throttled updates and removes
 * itself when stopped or destroyed. It registers on Start or on network instantiation, and the
 * IsRegistered flag stops the second path from registering it twice.
 */
using UnityEngine;

public class SlowUpdaterRefTracked<T> : RefTrackedBehavior<T>, ISlowUpdatable
        where T : RefTrackedBehavior<T>
{
    private bool IsRegistered;

    public float ThinksPerSecond = 1f;

    [System.NonSerialized]
    public float ThinkCoefficient = 1f;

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
        // When no load balancer instance exists, the flag stays set.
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

    protected override void OnNetInstantiate()
    {
        TryRegister();
        base.OnNetInstantiate();
    }

    public void StopSlowUpdate()
    {
        TryUnRegister();
    }

    public float GetThinksPerSecond()
    {
        // Effective rate, e.g. 2 thinks per second with coefficient 0.5 gives 1.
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

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();
        TryUnRegister();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        TryUnRegister();
    }

}
