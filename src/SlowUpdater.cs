/*
 * Registers a behaviour with the LoadBalancer for periodic SlowUpdate calls while it is enabled or
 * network-instantiated, and unregisters it on disable, network destroy or destroy. An IsRegistered
 * flag keeps repeated Start, OnEnable and OnNetInstantiate calls from registering twice.
 */
using UnityEngine;

[SDKScriptAttribute(NoMethods = true)]
public class SlowUpdater : HurtMonoBehavior,ISlowUpdatable
{
    public float ThinksPerSecond = 1f;

    /// <summary>
    /// Not serialized, so it starts at 1 and can only be changed at runtime.
    /// </summary>
    [System.NonSerialized]
    public float ThinkCoefficient = 1f;

    bool IsRegistered = false;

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
        // When no LoadBalancer instance exists nothing is called and the flag stays set.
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

    void OnEnable()
    {
        TryRegister();
    }

    void OnDisable()
    {
        TryUnRegister();
    }

    public virtual void OnNetInstantiate()
    {
        TryRegister();
        // Subclasses get NetworkStart only after registration.
        NetworkStart();
    }

    public virtual void NetworkStart()
    {

    }

    public void StopSlowUpdate()
    {
        TryUnRegister();
    }

    public virtual float GetThinksPerSecond()
    {
        // The rate the load balancer reads: 2 thinks per second with a coefficient of 0.5 gives 1.
        return ThinksPerSecond * ThinkCoefficient;
    }

    public virtual float SlowUpdate(float tickSizes)
    {
        return 0;
    }

    public MonoBehaviour GetBehavior()
    {
        return this;
    }

    public virtual void OnNetDestroy()
    {
        TryUnRegister();
    }

    public virtual void OnDestroy()
    {
        TryUnRegister();
    }
}
