/*
 * Holds a pooled network object's identity, owner, group ids and spawn data, along with its
 * buffered RPC streams and RPC lookup tables. Awake hands the view to the object pool. Each spawn
 * then calls SetData, which first runs Reset to return held streams to the pool and clear
 * callbacks from the previous use. The lowercase properties derive the local role from ViewID,
 * Owner and the local uLink player.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using uLink;
using UnityEngine;
using NetworkPlayer = uLink.NetworkPlayer;
using Network = uLink.Network;

using HHashCode = System.Int32;

public class HNetworkView : RefTrackedBehavior<HNetworkView>
{
    [HideInInspector] public HNetworkViewID ViewID;
    [HideInInspector] public NetworkPlayer Owner;
    [HideInInspector] public int GroupId;
    [System.NonSerialized] // don't save this...
    public int PrivateGroupId;
    [HideInInspector] public bool ManuallyManaged;
    [HideInInspector] public bool RequiresInstantSpawn;

    // Buffered RPCs
    public BufferedRPCConfig CreationRPC;
    public BufferedRPCConfig OwnerCreationRPC;
    public BufferedRPCConfig DestructionRPC;
    /// <summary>
    /// Buffered RPC streams are reference counted and may have more than one holder, so Reset frees
    /// one only when its last reference is gone.
    /// </summary>
    public List<BufferedRPCConfig> BufferedRPCs = new List<BufferedRPCConfig>();
    public List<IClientSpawnCallback> PreSpawnCallbacks = new List<IClientSpawnCallback>();
    public List<IClientSpawnCallback> PostSpawnCallbacks = new List<IClientSpawnCallback>();

    // Initial Spawn
    [HideInInspector] public Vector3 InitialPosition;
    [HideInInspector] public Quaternion InitialRotation;
    [HideInInspector] public ushort PrefabId;
    [HideInInspector] public int InitialData;
    [HideInInspector] public ushort InitialDataPlus;

    [HideInInspector] public PooledNetworkObjectConfig SourceConfig;

    public class RPCCacheRow
    {
        public Component Target;
        public System.Reflection.MethodInfo MethodInfo;
        public int RPCID;
        public MethodParameterReader ParamReader;
    }

    /// <summary>
    /// RPCCache maps a method name to its row and RPCCacheIdLookup maps an RPC id to its row;
    /// DumpRPCCache lists them as outgoing and incoming.
    /// </summary>
    public Dictionary<string, RPCCacheRow> RPCCache = new Dictionary<string, RPCCacheRow>();
    public Dictionary<int, RPCCacheRow> RPCCacheIdLookup = new Dictionary<int, RPCCacheRow>();
    public Dictionary<string, RPCCacheRow> RPCCacheLocalLoopback = new Dictionary<string, RPCCacheRow>();

    protected void Awake()
    {
        // The pool learns of every view as soon as its object awakens, before any SetData.
        Singleton<NetworkObjectPool>.Instance.ViewAwakeHook(this);
    }

    public void Reset()
    {
        ViewID = HNetworkViewID.unassigned;
        Owner = NetworkPlayer.unassigned;
        // -1 marks both group ids as unset.
        PrivateGroupId = -1;
        GroupId = -1;
        ManuallyManaged = false;
        PreSpawnCallbacks.Clear();
        PostSpawnCallbacks.Clear();

        HNetworkManager hManager = HNetworkManager.Instance;

        // Each stream is returned to the pool and its field set to null, so a second Reset cannot
        // release it twice.
        if (CreationRPC != null && CreationRPC.Stream != null)
        {
            hManager.BitStreamPool.Release(CreationRPC.Stream);
            CreationRPC.Stream = null;
        }

        if (OwnerCreationRPC != null && OwnerCreationRPC.Stream != null)
        {
            hManager.BitStreamPool.Release(OwnerCreationRPC.Stream);
            OwnerCreationRPC.Stream = null;
        }

        if (DestructionRPC != null && DestructionRPC.Stream != null)
        {
            hManager.BitStreamPool.Release(DestructionRPC.Stream);
            DestructionRPC.Stream = null;
        }

        for (int i = 0; i < BufferedRPCs.Count; ++i)
        {
            BufferedRPCConfig row = BufferedRPCs[i];
            // This view's reference is dropped first, and the stream goes back to the pool only
            // when no holder remains; the config row itself is returned to ClassInstancePool in
            // every case.
            row.Stream.RemoveReference();
            if (!row.Stream.HasReference())
            {
                hManager.BitStreamPool.Release(row.Stream);
            }
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(row);
        }

        BufferedRPCs.Clear();
    }

    public void SetData(InstanceInitialData data)
    {
        // Reset runs first so nothing from the object's previous spawn carries into the new
        // identity.
        Reset();
        this.Owner = data.Owner;
        ViewID = data.ViewID;
        transform.position = data.InitialPosition;
        transform.rotation = data.InitialRotation;
        InitialData = data.InitialData;
        InitialDataPlus = data.InitialDataPlus;

        SourceConfig = data.SourceConfig;

        GameObjectSerializer gSer = RefTrackedBehavior<GameObjectSerializer>.GetByTransform(transform);
        if (gSer != null)
        {
            gSer.LastNetworkViewId = networkView.viewID.Id;
        }
    }

    #region uLink Derived Properties

    public bool isMine
    {
        get
        {
            return this.isOwner;
        }
    }

    public bool isOwner
    {
        get
        {
            // A view with an unassigned ID is never owner, proxy or server, whatever Owner holds.
            return ViewID != HNetworkViewID.unassigned && Owner == Network.player;
        }
    }

    public bool isProxy
    {
        get
        {
            return ViewID != HNetworkViewID.unassigned && !this.isOwner;
        }
    }

    public bool isServer
    {
        get
        {
            // On the server, a client-owned view is both isProxy and isServer, while a
            // server-owned view is neither because isOwner is true.
            return ViewID != HNetworkViewID.unassigned && !this.isOwner && Network.isServer;
        }
    }

    public NetworkPlayer owner
    {
        get
        {
            return Owner;
        }
    }

    public HNetworkViewID viewID
    {
        get
        {
            return this.ViewID;
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    [ContextMenu("Net Destroy")]
    void NetDestroy()
    {
        HNetworkManager.Instance.NetDestroy(this);
    }

    [ContextMenu("Dump RPC Cache")]
    public void DumpRPCCache()
    {
        Debug.Log("Network View RPC Cache for ViewID " + this.viewID);
        Debug.Log("Outgoing");
        foreach (var kvp in RPCCache)
        {
            Debug.Log(kvp.Key + " : " + kvp.Value.RPCID);
        }
        Debug.Log("Incoming");
        foreach (var kvp in RPCCacheIdLookup)
        {
            Debug.Log(kvp.Key + " : " + kvp.Value.MethodInfo.Name);
        }
    }

    [ContextMenu("Dump ID")]
    public void DumpID()
    {
        Debug.LogFormat("{0} HNetworkViewID:{1}", name, ViewID.Id);
    }

}
