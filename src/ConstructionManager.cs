/*
 * Keeps the shared construction state: attachment points per type, cell and rotation key,
 * ownership stakes and structure managers per 40 m ownership cell, and locked removal points. The
 * server creates one networked StructureManager per ownership cell on demand and tells subscribed
 * clients to create the same view. When a player joins, InitClientStructures replays each cell
 * creation and its client initialisation to that player and then calls BuildStructures. The client
 * then builds meshes over several frames and answers StructureBuildCompleted, which marks its
 * session loaded. Cost limits are static, set on the server and pushed to clients as an RPC
 * stream.
 */
using System.Collections.Generic;
using System.Collections;
using System;

using uLink;
using Pathfinding;
using Pathfinding.RVO;

using UnityEngine;
using Pathfinding.RVO.Sampled;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
public class ConstructionManager : Singleton<ConstructionManager>
{
    /// <summary>
    /// Static, so every instance reads the same table; on clients the entries are overwritten by
    /// RPCSetStructureComplexityLimit with the server's values.
    /// </summary>
    public static Dictionary<EStructureCostType, uint> StructureCostLimits = new Dictionary<EStructureCostType, uint>
    {
        { EStructureCostType.Structure, 50000 },
        { EStructureCostType.Machine, 200 },
        { EStructureCostType.Plant, 25 },
    };

    /// <summary>
    /// Attachment count that BuildStructureMeshes accumulates before it yields a frame.
    /// </summary>
    public static int StructureFrameCombineLimit = 50;
    public static Dictionary<string, DynamicStructure> DynamicStructureManagerCache = new Dictionary<string, DynamicStructure>();

    /// <summary>
    /// Every type key must exist before any access by type, because the indexers throw on a missing
    /// key. OnLevelLoadStart adds the type keys, and Reset removes them along with everything else.
    /// </summary>
    public Dictionary<ushort, Dictionary<Int64, RotationKeyAttachmentMapping>> AttachmentPoints = new Dictionary<ushort, Dictionary<long, RotationKeyAttachmentMapping>>(); // Type, Cell

    public Dictionary<int, OwnershipStakeServer> OwnershipCells = new Dictionary<int, OwnershipStakeServer>();

    private readonly Dictionary<int, StructureManager> _structureCells = new Dictionary<int, StructureManager>();
    private HashSet<long> _lockedAttachments = new HashSet<long>();
    /// <summary>
    /// Reused by InitClientStructures and BuildStructureMeshes. Each clears and refills it when it
    /// starts, so a second run replaces the list the first is still walking.
    /// </summary>
    private List<StructureManager> _structureManagerCache;
    public Collider MagicalAnchorRaycastCollider;
    public Transform MagicalAnchorRaycastColliderTransform;
    public OwnershipCellVisualisation OwnershipCellVisualisation;
    [NonSerialized] public Mesh NoBuildCube;
    public NetworkInstantiateConfig StructureManagerPrefab;
    public Material ErrorMaterial;
    public bool SyncReceived = false;
    public bool BuildCompleted = false;
    public static bool StructureDecayEnabled = true;
    public static float StructureDecayFrequency = 600f;
    public static Vector2 StructureDecayDamage = new Vector2(5, 10);
    public static float StructureDecayModifyTime = 86400f; //24 hours
    public static float StructurePlacementGracePeriod = 300f;
    /// <summary>
    /// Recomputed every FixedUpdate as the server's download rate limit times the fixed step; for
    /// example, 10000 per second at 0.02 s gives 200.
    /// </summary>
    public static int StructureSyncFramePacketBudget = 0;

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so AttachmentPoints must be empty (for example
    /// after Reset) before a second level load runs this.
    /// </summary>
    private void OnLevelLoadStart()
    {
        var enumerator = AttachmentPointTypeManager.GetBase().GetFirstEnumerator();
        while (enumerator.MoveNext())
        {
            AttachmentPoints.Add(enumerator.Current.Key, new Dictionary<long, RotationKeyAttachmentMapping>());
        }

        SyncReceived = false;
        BuildCompleted = false;
    }
    /// <summary>
    /// Subscriptions made here are undone in OnDestroy; the no-build cube mesh is built once per
    /// instance.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        MagicalAnchorRaycastColliderTransform = MagicalAnchorRaycastCollider.transform;
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
        Singleton<GameManager>.Instance.OnGameReset += Reset;
        Singleton<GameManager>.Instance.OnLevelLoadStart += OnLevelLoadStart;
        NoBuildCube = BuildNoBuildCube();
    }

    /// <summary>
    /// Unit cube centred on the origin: eight shared corner vertices and six faces of two triangles
    /// each, twelve triangles in one submesh.
    /// </summary>
    Mesh BuildNoBuildCube()
    {
        Mesh noBuildMesh = new Mesh();
        List<Vector3> vertices = new List<Vector3>();
        //8 Verts
        List<int> tris = new List<int>();
        vertices.Add(new Vector3(0.5f, 0.5f, 0.5f));
        vertices.Add(new Vector3(-0.5f, 0.5f, 0.5f));
        vertices.Add(new Vector3(0.5f, -0.5f, 0.5f));
        vertices.Add(new Vector3(-0.5f, -0.5f, 0.5f));
        vertices.Add(new Vector3(0.5f, 0.5f, -0.5f));
        vertices.Add(new Vector3(-0.5f, 0.5f, -0.5f));
        vertices.Add(new Vector3(0.5f, -0.5f, -0.5f));
        vertices.Add(new Vector3(-0.5f, -0.5f, -0.5f));

        tris.AddRange(new int[] { 0, 1, 2, 1, 3, 2 });
        tris.AddRange(new int[] { 4, 0, 6, 0, 2, 6 });
        tris.AddRange(new int[] { 5, 4, 6, 6, 7, 5 });
        tris.AddRange(new int[] { 1, 5, 3, 5, 7, 3 });
        tris.AddRange(new int[] { 4, 5, 0, 5, 1, 0 });
        tris.AddRange(new int[] { 2, 3, 6, 3, 7, 6 });

        noBuildMesh.SetVertices(vertices);
        noBuildMesh.SetTriangles(tris, 0);
        return noBuildMesh;
    }

    /// <summary>
    /// Once the client is ready it asks the server for the current limits; the server answers only
    /// that sender through InvalidateBuildLimits(info).
    /// </summary>
    void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientReady)
        {
            RPC("RPCRequestBuildLimitSync", uLink.RPCMode.Server);
        }
    }

    public void VisualizeOwnershipCell(int cell, float height)
    {
        OwnershipCellVisualisation.SetCell(cell, height);
    }

    public void DisableOwnershipCellVisualisation()
    {
        if (OwnershipCellVisualisation != null)
        {
            OwnershipCellVisualisation.Disable();
        }
    }


    /// <summary>
    /// Adds the weight to the entry for the rotation key or creates one owned by this manager. An
    /// existing entry keeps its first Structure, so a later manager is not recorded.
    /// </summary>
    public void RegisterAttachmentPoint(long cell, ushort type, IStructureManager manager, sbyte rotationKey, byte weight)
    {
        RotationKeyAttachmentMapping dict = GetAttachmentPointData(cell, type);
        if (dict.ContainsKey(rotationKey))
        {
            dict[rotationKey].Count += weight;
        }
        else
        {
            StructureAttachmentPoint p = new StructureAttachmentPoint
            {
                Structure = manager,
                RotationKey = rotationKey,
                Count = weight
            };
            // Writes into the same mapping that GetAttachmentPointData returned, because that call
            // has already stored it under type and cell.
            AttachmentPoints[type][cell][rotationKey] = p;
        }

        // Registration repeats on every call while the count is 8 or more. For example, weights 4
        // then 4 register on the second call, and a further 4 (count 12) registers again.
        if (dict[rotationKey].Count >= 8)
        {
            Singleton<AttachmentProximityManager>.Instance.RegisterAttachmentPoint(cell, type, dict);
        }
    }

    /// <summary>
    /// Even a lookup stores an empty mapping for an unknown cell, so reads grow the dictionary; an
    /// unknown type throws.
    /// </summary>
    public RotationKeyAttachmentMapping GetAttachmentPointData(long cell, ushort type)
    {
        RotationKeyAttachmentMapping dict;
        if (!AttachmentPoints[type].TryGetValue(cell, out dict))
        {
            dict = new RotationKeyAttachmentMapping();
            AttachmentPoints[type][cell] = dict;
        }
        return dict;
    }

    /// <summary>
    /// Subtracts the weight, then prunes in stages. It deactivates the proximity entry at 8 or
    /// below, drops the rotation key at zero, and drops the cell once no keys remain. Example: 12 −
    /// 4 = 8 unregisters but keeps the entry; a further −8 reaches 0 and removes it.
    /// </summary>
    public void UnRegisterAttachmentPoint(long cell, ushort type, sbyte rotationkey, byte weight)
    {
        // A zero weight is only logged; the method still runs with it.
        if (weight == 0)
        {
            Debug.LogError("Attachment point weight was zero - this should never happen!");
        }

        RotationKeyAttachmentMapping dict = GetAttachmentPointData(cell, type);
        if (!dict.ContainsKey(rotationkey))
        {
            return;
        }

        // The increase path activates at 8 or more but this path deactivates at 8 or less, so a
        // count of exactly 8 ends active or inactive depending on the direction it was reached.
        dict[rotationkey].Count -= weight;

        //De activate attachment point if it is 8 or less.
        if (dict[rotationkey].Count <= 8)
        {
            Singleton<AttachmentProximityManager>.Instance.UnRegisterAttachmentPoint(cell, type);
        }

        if (dict[rotationkey].Count == 0)
        {
            dict.Remove(rotationkey);
        }


        if (dict.GetCount() == 0)
        {
            AttachmentPoints[type].Remove(cell);
        }
    }

    //Returns null if invalid pos
    public OwnershipStakeServer GetOwnerStake(Vector3 vector3)
    {
        // The position is reduced to its 40 m ownership cell; the height is ignored.
        OwnershipStakeServer result;
        OwnershipCells.TryGetValue(ConstructionUtilities.GetOwnershipCell(vector3), out result);

        return result;
    }

    /// <summary>
    /// Clears the dependent construction managers first, then destroys each cell's StructureManager
    /// object and empties every local map. This includes the per-type keys of AttachmentPoints.
    /// </summary>
    public void Reset()
    {
        Singleton<AttachmentProximityManager>.Instance.DeActivateAll();
        Singleton<ConstructionAttachmentManager>.Instance.ClearData();
        Singleton<MachineNetworkManager>.Instance.ClearData();
        AttachmentPointTypeManager.ClearCustomTypes();
        foreach (var structureManager in _structureCells)
        {
            if (structureManager.Value != null)
            {
                Destroy(structureManager.Value.gameObject);
            }
        }

        DisableOwnershipCellVisualisation();
        AttachmentPoints.Clear();
        OwnershipCells.Clear();
        _structureCells.Clear();
        _lockedAttachments.Clear();
    }

    public StructureManager GetOrCreateStructureCellManager(Vector3 position)
    {
        var cell = ConstructionUtilities.GetOwnershipCell(position);
        StructureManager structureCellManager;
        // The null check uses Unity's equality, so an entry whose object was destroyed is treated
        // as missing and replaced.
        if (!_structureCells.TryGetValue(cell, out structureCellManager) || structureCellManager == null)
        {
            structureCellManager = CreateStructureCellServer(cell);
        }

        return structureCellManager;
    }

    /// <summary>
    /// Allocates the view id first so the server and the clients build the cell with the same id.
    /// The broadcast to group 2 is skipped while the game serializer is loading.
    /// </summary>
    StructureManager CreateStructureCellServer(int cell)
    {
        HNetworkViewID viewId = Singleton<HNetworkManager>.Instance.AllocateNetworkViewId();
        StructureManager structureManager = CreateStructureCellManually(cell, viewId);
        if (!Singleton<GameSerializer>.Instance.IsLoading)
        {
            RPCToGroupSubscribed("CreateStructureCellManually", 2, cell, viewId);
        }

        return structureManager;
    }

    /// <summary>
    /// Runs on the server directly and on clients as an RPC. The server instantiates the real
    /// prefab and clients its proxy, placed at the cell's minimum corner. Each then gets the given
    /// view id and is registered under the cell.
    /// </summary>
    [RPC]
    StructureManager CreateStructureCellManually(int cell, HNetworkViewID viewId)
    {
        HNetworkView prefabFrom = Network.isServer ? StructureManagerPrefab.networkView : StructureManagerPrefab.ProxyObject.GetComponent<HNetworkView>();
        Vector3 position = ConstructionUtilities.GetOwnershipCellMin(cell).x0z(100);
        HNetworkView networkViewInstance = (HNetworkView)Instantiate(prefabFrom, position, Quaternion.identity);

        var view = networkViewInstance.HNetworkView();
        Singleton<NetworkObjectPool>.Instance.SetupManualInstanceWithRPCCache(view, prefabFrom);
        view.ViewID = viewId;
        Singleton<HNetworkManager>.Instance.SetupManualView(view, 2, false);
        networkViewInstance.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        var structureManager = networkViewInstance.GetComponent<StructureManager>();
        RegisterStructureManager(cell, structureManager);
        structureManager.Cell = cell;
        return structureManager;
    }

    /// <summary>
    /// A duplicate cell is only warned about; the new manager replaces the old one in the map.
    /// </summary>
    public void RegisterStructureManager(int cell, StructureManager structureManager)
    {
        if (_structureCells.ContainsKey(cell))
        {
            Debug.LogWarning("Structure cell already registered " + cell);
        }
        _structureCells[cell] = structureManager;
    }

    /// <summary>
    /// Lookup only; returns null when no manager exists, and never creates one.
    /// </summary>
    public StructureManager GetStructureCellManager(Vector3 position)
    {
        StructureManager manager;
        _structureCells.TryGetValue(ConstructionUtilities.GetOwnershipCell(position), out manager);
        return manager;
    }

    /// <summary>
    /// Snapshots all tracked managers, then handles only the server ones. For each, it tells the
    /// player to create the cell and waits for that manager's InitializeClient coroutine. A
    /// disconnect checked before each cell and at the end stops it before BuildStructures is sent.
    /// </summary>
    public IEnumerator InitClientStructures(PlayerSession session)
    {
        if (_structureManagerCache == null)
        {
            _structureManagerCache = new List<StructureManager>();
        }
        _structureManagerCache.Clear();

        var structureEnumerator = RefTrackedBehavior<StructureManager>.GetEnumerator();
        while (structureEnumerator.MoveNext())
        {
            _structureManagerCache.Add(structureEnumerator.Current.Value);
        }

        for (var i = 0; i < _structureManagerCache.Count; i++)
        {
            var structureManager = _structureManagerCache[i] as StructureManagerServer;
            if (!session.Player.isConnected)
            {
                Debug.Log("Client disconnected, aborting");
                yield break;
            }

            if (structureManager != null)
            {
                RPC("CreateStructureCellManually", session.Player, structureManager.Cell, structureManager.networkView.viewID);
                yield return StartCoroutine(structureManager.InitializeClient(session.Player));
            }
        }

        if (!session.Player.isConnected)
        {
            Debug.Log("Client disconnected, aborting");
            yield break;
        }
        RPC("BuildStructures", session.Player);
    }

    /// <summary>
    /// Client entry point once every cell has been sent; SyncReceived records that the download
    /// finished.
    /// </summary>
    [RPC]
    public void BuildStructures()
    {
        // build calls are ignored on the server
        if (Network.isServer)
        {
            return;
        }

        SyncReceived = true;
        StartCoroutine(BuildStructureMeshes());
    }

    /// <summary>
    /// Waits one second, then takes a snapshot and, for each live manager, processes its command
    /// buffer and ends batch mode. Attachment counts are summed and a frame is yielded once the sum
    /// passes StructureFrameCombineLimit. Example: counts 30 and 30 reach 60 &gt; 50, so it yields
    /// and resets to 0.
    /// </summary>
    public IEnumerator BuildStructureMeshes()
    {
        if (_structureManagerCache == null)
        {
            _structureManagerCache = new List<StructureManager>();
        }
        _structureManagerCache.Clear();

        Debug.Log("Combining Structure Prefabs");
        //Wait 1 second so the ui can initialize.
        yield return new WaitForSeconds(1);

        var structureEnumerator = RefTrackedBehavior<StructureManager>.GetEnumerator();
        while (structureEnumerator.MoveNext())
        {
            _structureManagerCache.Add(structureEnumerator.Current.Value);
        }

        var costAccum = 0;
        for (var i = 0; i < _structureManagerCache.Count; i++)
        {
            // Progress is i/count, so the last manager shows (n−1)/n; the full value is set after
            // the loop.
            var percentageFull = (float)i / _structureManagerCache.Count;
            LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Combining Structure Message").SafeFormat(Mathf.Round(percentageFull * 100f));
            LevelLoadingText.LoadingProgress = percentageFull;
            while (LevelLoadingText.LoadingProgress > 1f)//loop added because of rounding errors 
            {
                LevelLoadingText.LoadingProgress -= 1f;
            }

            var structureManager = _structureManagerCache[i];
            // Unity's overloaded null checks skip managers destroyed after the snapshot.
            if (!structureManager || structureManager == null || structureManager.Equals(null))
            {
                continue;
            }

            costAccum += structureManager.GetAttachmentCount();
            structureManager.ProcessCommandBuffer();
            structureManager.EndBatchMode(false);

            if (costAccum > StructureFrameCombineLimit)
            {
                yield return null;
                costAccum = 0;
            }
        }

        Debug.Log(" Completed");
        // Tells the server this client finished building; BuildCompleted is set locally last.
        RPC("StructureBuildCompleted", RPCMode.Server);
        LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Requesting Spawn");
        LevelLoadingText.LoadingProgress = 1f; //Just in case theres any rounding errors.
        BuildCompleted = true;
    }

    /// <summary>
    /// Server side: a sender with no identity is disconnected; otherwise its session is marked
    /// loaded.
    /// </summary>
    [RPC]
    public void StructureBuildCompleted(NetworkMessageInfo info)
    {
        var identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogError("StructureBuildCompleted failed, no identity");
            StartCoroutine(Singleton<GameManager>.Instance.DisconnectPlayerSync(info.sender, "StructureBuildCompleted failed, no identity"));
            return;
        }


        identity.ConnectedSession.IsLoaded = true;
    }

    /// <summary>
    /// Drops the whole cell entry for the type regardless of counts, and does not call
    /// AttachmentProximityManager.
    /// </summary>
    public void UnRegisterAllAttachmentPoints(long cell, ushort type)
    {
        if (!AttachmentPoints[type].Remove(cell))
        {
            Debug.LogError("Tried to unregister point but it didn't exist?");
        }
    }

    public void GetStructureComplexityLimitClient(EStructureCostType type)
    {
        RPC("RPCGetStructureComplexityLimitProxy", uLink.RPCMode.Server, type);
    }

    /// <summary>
    /// Server only; updates one limit and rebroadcasts the whole table to every client.
    /// </summary>
    public void SetStructureComplexityLimitServer(EStructureCostType type, uint limit)
    {
        if (Network.isClient)
        {
            Debug.LogError("This must be executed on the server!");
            return;
        }

        StructureCostLimits[type] = limit;
        InvalidateBuildLimits(null);
        Debug.Log($"Set Structure Complexity Limit {type} to {limit}");
    }

    [RPC]
    public void RPCRequestBuildLimitSync(NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            Debug.LogError("Must be executed on the server!");
            return;
        }

        InvalidateBuildLimits(info);
    }

    /// <summary>
    /// Stream layout is an int32 count, then an int32 key and a uint32 value per entry;
    /// RPCSetStructureComplexityLimit reads in that order. With three types that is 4 + 3 × 8 = 28
    /// bytes. A null info replaces the buffered RPC for all other clients, so late joiners get only
    /// the latest table; otherwise only the sender is answered.
    /// </summary>
    void InvalidateBuildLimits(NetworkMessageInfo info)
    {
        BitStreamPooled pooled = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(28);
        pooled.Stream.WriteInt32(StructureCostLimits.Count);
        foreach (var kvp in StructureCostLimits)
        {
            pooled.Stream.WriteInt32((int)kvp.Key);
            pooled.Stream.WriteUInt32(kvp.Value);
        }

        if (info == null)
        {
            RemoveRPCsByName("RPCSetStructureComplexityLimit");
            RPCS("RPCSetStructureComplexityLimit", uLink.RPCMode.OthersBuffered, true, pooled, null); //dont have to worry about purged as only happens when adding structures, and thats on server (so will replicate to new people fine)
        }
        else
        {
            RPCS("RPCSetStructureComplexityLimit", info.sender, true, pooled);
        }
    }

    /// <summary>
    /// Keys missing from the stream keep their current client values.
    /// </summary>
    [RPC]
    public void RPCSetStructureComplexityLimit(BitStream stream)
    {
        if (!Network.isClient)
        {
            Debug.LogError("Must be executed on the client!");
            return;
        }

        var count = stream.ReadInt32();
        for (var i = 0; i < count; i++)
        {
            var key = (EStructureCostType)stream.ReadInt32();
            var value = stream.ReadUInt32();
            StructureCostLimits[key] = value;
        }
    }

    public void FixedUpdate()
    {
        StructureSyncFramePacketBudget = (int)(Singleton<GameManager>.Instance.ServerConfig.StructureDownloadRateLimit * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Locks by removal-point cell; locking logs lookup errors, while unlocking and the data-based
    /// check suppress them.
    /// </summary>
    public void LockAttachment(AttachmentData data)
    {
        _lockedAttachments.Add(ConstructionUtilities.GetRemovalPointFromAttachmentData(data));
    }

    public void UnlockAttachment(AttachmentData data)
    {
        _lockedAttachments.Remove(ConstructionUtilities.GetRemovalPointFromAttachmentData(data, true));
    }

    public bool IsAttachmentLocked(long removalPointCell)
    {
        return _lockedAttachments.Contains(removalPointCell);
    }

    public bool IsAttachmentLocked(AttachmentData data)
    {
        return _lockedAttachments.Contains(ConstructionUtilities.GetRemovalPointFromAttachmentData(data, true));
    }

    public void ForcePreloadPlayerStructures(PlayerIdentity ident, Vector3 position)
    {
        if (ident == null || !ident.FullyConnected())
        {
            Debug.Log("Tried to force structure of not connected player");
            return;
        }

        RPC("RPCPreloadStructureCulling", ident.ConnectedSession.Player, position);
    }

    /// <summary>
    /// Forces LOD on for the cell containing the position and its four neighbours one 40 m
    /// ownership cell away along x and z; diagonal cells are not included.
    /// </summary>
    [RPC]
    public void RPCPreloadStructureCulling(Vector3 position)
    {
        StructureManager structureToForce = GetStructureCellManager(position);
        if (structureToForce != null)
        {
            ForceStructureLodEnabled(structureToForce);
        }
        structureToForce = GetStructureCellManager(position + Vector3.forward * 40);
        if (structureToForce != null)
        {
            ForceStructureLodEnabled(structureToForce);
        }
        structureToForce = GetStructureCellManager(position + Vector3.back * 40);
        if (structureToForce != null)
        {
            ForceStructureLodEnabled(structureToForce);
        }
        structureToForce = GetStructureCellManager(position + Vector3.left * 40);
        if (structureToForce != null)
        {
            ForceStructureLodEnabled(structureToForce);
        }
        structureToForce = GetStructureCellManager(position + Vector3.right * 40);
        if (structureToForce != null)
        {
            ForceStructureLodEnabled(structureToForce);
        }
    }

    /// <summary>
    /// A null manager is only logged.
    /// </summary>
    void ForceStructureLodEnabled(StructureManager man)
    {
        if (man == null)
        {
            Debug.Log("Tried to force structure of nothing");
            return;
        }

        var managerLod = man.GetComponent<StructureManagerLod>();
        managerLod.ForceOn();
    }

    /// <summary>
    /// The GameManager check avoids touching it during shutdown when it is already gone.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        // instance destroyed there is no need to de-register event handlers
        if (Singleton<GameManager>.HasInstance())
        {
            Singleton<GameManager>.Instance.OnGameStateChange -= OnGameStateChange;
            Singleton<GameManager>.Instance.OnGameReset -= Reset;
            Singleton<GameManager>.Instance.OnLevelLoadStart -= OnLevelLoadStart;
        }
    }

    internal void DestroyStructureManager(HNetworkView view)
    {
    }
}
