/*
 * Looks up the NetworkEntityManagerBase on the same GameObject lazily, on first use of
 * NetworkManager or in OnNetInstantiate, which then calls the NetworkStart hook that subclasses
 * override.
 */
using UnityEngine;

[SDKScript]
public class NetworkEntityComponentBase : HurtMonoBehavior
{
    private NetworkEntityManagerBase _networkManager;
    protected bool Initialized;

    protected NetworkEntityManagerBase NetworkManager
    {
        get
        {
            if( !Initialized ) Initialize();
            return _networkManager;
        }
    }

    public virtual void OnNetInstantiate()
    {
        if( !Initialized ) Initialize();

        NetworkStart();
    }

    private void Initialize()
    {
        _networkManager = GetComponent<NetworkEntityManagerBase>();
        Initialized = true;
    }

    protected virtual void NetworkStart()
    {
    }
}
