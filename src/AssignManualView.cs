/*
 * Gives a scene object a network view with a fixed, manually chosen ID so that server and client
 * can address it without network instantiation. Awake subscribes to the GameManager connection
 * events. Connecting as a client or starting as a server runs Setup, which attaches and resets the
 * HNetworkView, assigns the ID, builds RPC tables from the two prefabs and registers the view with
 * HNetworkManager. OnDestroy removes the same three handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssignManualView : HurtMonoBehavior
{
    /// <summary>
    /// Raw ID wrapped into an HNetworkViewID by Setup; server and client must use the same value
    /// for the view to line up.
    /// </summary>
    public int ID;
    private HNetworkViewID originalId;

    public GameObject ServerPrefab;
    public GameObject ClientPrefab;
    
    /// <summary>
    /// Decides which prefab's bindings get the true flag in FillRPCCache: the server list gets
    /// !isServer and the client list gets isServer.
    /// </summary>
    public bool isServer = true;

    public void Awake()
    {
        Singleton<GameManager>.Instance.OnConnectedToServer += OnConnectedToServer;
        Singleton<GameManager>.Instance.OnServerInitialized += OnServerInitialized;
        Singleton<GameManager>.Instance.OnDisconnectedFromServer += OnDisconnectedFromServer;
    }


    public void Setup()
    {
        gameObject.GetOrAddComponent<HNetworkView>();
        // Setup runs again on every connect or server start, so the view is reset before the ID
        // and RPC cache are applied again.
        this.networkView.Reset();
        originalId = new HNetworkViewID(ID);
        this.networkView.ViewID = originalId;
        FillRPCCache();
        Singleton<HNetworkManager>.Instance.SetupManualView(this.networkView, 0, true);

        networkView.SourceConfig = new PooledNetworkObjectConfig();
    }

    public void FillRPCCache()
    {
        var serverRPCS = new List<PooledNetworkObjectConfig.RPCBinding>();
        var clientRPCS = new List<PooledNetworkObjectConfig.RPCBinding>();

        // Both binding lists are filled before AssignRPCIDs, so IDs are handed out over the server
        // and client sets together.
        PooledNetworkObjectConfig.GetRPCBindingCache(ServerPrefab, serverRPCS);
        PooledNetworkObjectConfig.GetRPCBindingCache(ClientPrefab, clientRPCS);

        NetworkInstantiateConfigInternal.AssignRPCIDs(serverRPCS, clientRPCS, clientRPCS);

        // Exactly one of the two calls passes true, because the flags are isServer and its
        // negation.
        PooledNetworkObjectConfig.InitializeRPCCacheForInstance(serverRPCS, null, networkView, !isServer);
        PooledNetworkObjectConfig.InitializeRPCCacheForInstance(clientRPCS, null, networkView, isServer);
    }

    private void OnConnectedToServer()
    {
        Setup();
    }

    private void OnServerInitialized()
    {
        Setup();
    }

    private void OnDisconnectedFromServer()
    {
    }

    public void OnDestroy()
    {
        // During shutdown the GameManager singleton may already be gone, so there is nothing to
        // unsubscribe from.
        if (!Singleton<GameManager>.HasInstance())
        {
            return;
        }
        Singleton<GameManager>.Instance.OnConnectedToServer -= OnConnectedToServer;
        Singleton<GameManager>.Instance.OnServerInitialized -= OnServerInitialized;
        Singleton<GameManager>.Instance.OnDisconnectedFromServer -= OnDisconnectedFromServer;
    }
}
