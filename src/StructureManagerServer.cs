/*
 * Server-side manager for one structure cell. It tracks dynamic structures and their build-limit
 * costs, queues attachment property changes, and pushes both to other peers as compact bit-stream
 * RPCs. Methods that change state only set a flag or queue an entry and register with
 * LoadBalancer; FireLateUpdate then drains that work once per frame and registers again while any
 * remains. It also streams deployment data to a joining client in budgeted packets spread over
 * frames, builds and reads save containers, and applies random decay damage from SlowUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HurtworldSerialization;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;

/// <summary>
///  Registers with LoadBalancer to deal with batched structure updates
///  The manager is responsible for network sync: local hash table, sending/receiving updates
/// </summary>
public class StructureManagerServer : StructureManager, ILateUpdateCallback
{
    // For queueing attachment property updates to send
    private Dictionary<long,AttachmentProperties> _updatePropertiesThisFrame;

    /// <summary>
    /// Dynamic structures counted toward StructureCosts. Null or inactive entries are pruned lazily
    /// by RecalculateDynamicCost rather than when they are destroyed.
    /// </summary>
    private readonly List<DynamicStructure> _dynamicStructures;

    private StructureManagerCollider _colliderManager;

    /// <summary>
    /// Set whenever StructureCosts changes and consumed in FireLateUpdate, which then rebroadcasts
    /// the whole cost table.
    /// </summary>
    private bool _buildCostsInvalidated;

    /// <summary>
    /// Timestamp from DateTimeX.ToUtcInt, written by SetModified and restored from saves.
    /// SlowUpdate holds off decay until StructureDecayModifyTime has passed since this value.
    /// </summary>
    private int _lastModified;

    /// <summary>
    /// Time.time of the last decay hit, used by SlowUpdate to space out hits.
    /// </summary>
    private float _lastDecay;

    /// <summary>
    /// When set, FireLateUpdate asks ConstructionManager to destroy this manager, but only if it
    /// holds no attachments, no dynamic structures and is not in batch mode.
    /// </summary>
    private bool _destroyThisFrame;


    private StructureManagerServer()
    {
        _dynamicStructures = new List<DynamicStructure>();
    }

    private StructureRendererEditor __editorRenderer;
    /// <summary>
    /// The Unity bool conversion on the field makes this query GetComponent again after the cached
    /// component is destroyed.
    /// </summary>
    public StructureRendererEditor EditorRenderer
    {
        get
        {
            if (!__editorRenderer)
            {
                __editorRenderer = GetComponent<StructureRendererEditor>();
            }
            return __editorRenderer;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _colliderManager = GetComponent<StructureManagerCollider>();
        // Created in Awake, so nothing may queue property updates before Awake has run.
        _updatePropertiesThisFrame = new Dictionary<long, AttachmentProperties>();
    }

    public void RegisterDynamicObject(DynamicStructure dynamicStructure)
    {
        _dynamicStructures.Add(dynamicStructure);
        // Adding a structure triggers a full recount of its cost type and schedules a late-update
        // broadcast.
        RecalculateDynamicCost(dynamicStructure.BuildLimitCostConfiguration.Type);
    }

    /// <summary>
    /// Rebuilds the total for one cost type from scratch instead of adjusting it, so destroyed
    /// entries drop out. For example, two active structures of type T costing 3 and 5 plus one
    /// destroyed one leave T at 8 and remove the destroyed entry. Totals for other types are
    /// untouched.
    /// </summary>
    private void RecalculateDynamicCost(EStructureCostType type)
    {
        StructureCosts[type] = 0;
        // Go from back to front so we can remove items safely
        for (int i = _dynamicStructures.Count - 1; i >= 0; i--)
        {
            // Unity's overloaded null check also catches destroyed objects.
            if (_dynamicStructures[i] == null || !_dynamicStructures[i].isActiveAndEnabled)
            {
                _dynamicStructures.RemoveAt(i);
                continue;
            }
            DynamicStructure structure = _dynamicStructures[i];
            if (structure.BuildLimitCostConfiguration.Type == type)
            {
                StructureCosts[type] += structure.BuildLimitCostConfiguration.Cost;
            }
        }
        // The broadcast is deferred to late update, so several registrations in one frame send a
        // single packet.
        _buildCostsInvalidated = true;
        LoadBalancer.Instance.RegisterForLateUpdate(this);
    }

    public override void EndBatchMode(bool networkNotify = false)
    {
        base.EndBatchMode(networkNotify);
        for (int i = 0; i < _dynamicStructures.Count; i++)
        {
            // Once batching ends, each dynamic structure is made to re-evaluate against the
            // finished build.
            _dynamicStructures[i].ForceThink();
        }
    }

    public void FireLateUpdate()
    {
        // The destroy check runs first and returns early, so a manager being destroyed sends no
        // further cost or property packets.
        if (_destroyThisFrame)
        {
            _destroyThisFrame = false;
            if (!_isBatchMode && DeploymentData.Count == 0 && _dynamicStructures.Count == 0)
            {
                ConstructionManager.Instance.DestroyStructureManager(networkView);
                return;
            }
        }
        if (_buildCostsInvalidated)
        {
            _buildCostsInvalidated = false;
            InvalidateBuildCosts();
        }
        if (_updatePropertiesThisFrame.Count > 0)
        {
            SendAttachmentUpdatesToProxy();
        }
        // Register ourselves again to be fired next frame while work remains
        if (_updatePropertiesThisFrame.Count > 0 ||
            _buildCostsInvalidated ||
            _destroyThisFrame)
        {
            LoadBalancer.Instance.RegisterForLateUpdate(this);
        }
    }

    /// <summary>
    /// Sends a network packet containing properties that has been updated this frame.
    /// The packet is created using BitStreams instead of the normal serialization to make it as compact as possible.
    /// </summary>
    private void SendAttachmentUpdatesToProxy()
    {
        // Packet layout: an Int32 entry count, then for each entry the Int64 cell key followed by
        // the properties' own serialization. The receiver must read in this order.
        BitStreamPooled lease;
        lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        lease.Stream.WriteInt32(_updatePropertiesThisFrame.Count);
        foreach (var p in _updatePropertiesThisFrame)
        {
            lease.Stream.WriteInt64(p.Key);
            p.Value.Serialize(lease.Stream);
        }
        RPCS("UpdateAttachmentRPC",uLink.RPCMode.Others, true, lease, null);
        // Clearing after the send means each queued change goes out exactly once.
        _updatePropertiesThisFrame.Clear();
    }

    private void InvalidateBuildCosts()
    {
        // Removes earlier RPCs of this name before sending a new one, which always carries the
        // full table and not only the changed type.
        RemoveRPCsByName("RPCUpdateDynamicCosts");

        BitStreamPooled lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        // Layout: an Int32 count, then for each cost type its enum value as Int32 and its total as
        // UInt32.
        lease.Stream.WriteInt32(StructureCosts.Count);
        foreach (var kvp in StructureCosts)
        {
            lease.Stream.WriteInt32((int)kvp.Key);
            lease.Stream.WriteUInt32(kvp.Value);
        }
        RPCS("RPCUpdateDynamicCosts", uLink.RPCMode.Others, true, lease);
    }

    public void DeRegisterDynamicObject(DynamicStructure dynamicStructure)
    {
        // If the structure is not in the list, Remove does nothing, but the recount and broadcast
        // still run.
        _dynamicStructures.Remove(dynamicStructure);
        RecalculateDynamicCost(dynamicStructure.BuildLimitCostConfiguration.Type);
    }

    /// <summary>
    /// Server side init of object, called when network starts
    /// Sends a message to clients to trigger init
    /// </summary>
    protected override void NetworkStart()
    {
        base.NetworkStart();
        // Unity Invoke looks FlagInit up by name after 0.1 s, so renaming the method silently
        // breaks client init.
        Invoke("FlagInit", 0.1f);
    }

    /// <summary>
    /// Server side to trigger init on client
    /// Sends a message to clients to trigger init
    /// </summary>
    public void FlagInit()
    {
        // Sent to every other peer, whereas InitializeClient targets one client.
        BitStreamPooled lease;
        lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        lease.Stream.WriteBoolean(true);
        lease.Stream.WriteInt32(0);
        RPCS("RPCInitClient", uLink.RPCMode.Others, true, lease);
    }


    /// <summary>
    /// Serializes initData array onto bit stream and sends to specified client
    /// </summary>
    public IEnumerator InitializeClient(uLink.NetworkPlayer client)
    {
        if (DeploymentData.Count == 0)
            yield break;

        var deploymentDataIndex = 0;
        while (deploymentDataIndex < DeploymentData.Count)
        {
            // Recomputed on every pass because the static budget is shared and is spent by each
            // attachment written.
            int maxAttachmentsPerPacket = ConstructionManager.StructureSyncFramePacketBudget/9;
            if (maxAttachmentsPerPacket <= 0)
            {
                yield return null;
                continue;
            }
            int thisPacketSize = Mathf.Min(maxAttachmentsPerPacket, DeploymentData.Count - deploymentDataIndex,
                250);
            BitStreamPooled lease;
            lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
            // Each packet carries this client's build authorization flag.
            lease.Stream.WriteBoolean(GetPlayerAuth(client));
            lease.Stream.WriteByte((byte) thisPacketSize);
            var count = 0;
            while (count < thisPacketSize)
            {
                // The index advances before validation, so an error exit leaves the partly written
                // packet unsent.
                AttachmentData d = DeploymentData[deploymentDataIndex++];

                ushort identifierIndex = ConstructionAttachmentManager.Instance.GetIndexFromIdentifier(d.Prefab.Identifier);

                // SHOULD NOT HAPPEN!
                if (identifierIndex > 250)
                {
                    Debug.LogError("Attachment identifier index too long");
                    yield break;
                }
                lease.Stream.WriteByte((byte) identifierIndex);

                ushort localAttachmentType = d.Prefab.GetLocalAttachmentType();
                if (localAttachmentType > 250)
                {
                    Debug.LogError("Attachment identifier index too long");
                    yield break;
                }
                lease.Stream.WriteByte((byte) localAttachmentType);
                // Per-attachment layout after the two index bytes: Int64 cell, SByte rotation key,
                // byte local attachment index, then the serialized properties.
                lease.Stream.WriteInt64(d.CommandRow.Cell);
                lease.Stream.WriteSByte(d.CommandRow.RotationKey);
                lease.Stream.WriteByte(d.CommandRow.LocalAttachmentIndex);
                d.Properties.Serialize(lease.Stream);
                count++;
                // Charges a flat 9 against the budget, whatever the actual serialized size.
                ConstructionManager.StructureSyncFramePacketBudget -= 9;
            }
            RPCS("RPCInitClient", client, true, lease);
        }
    }

    #region Generation

    // Gets called during serialization OR through RPC for runtime changes
    //IMPORTANT: Only meant to be called on server through 'CreateConstruction'
    public override ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem)
    {
        // Converts the anchor position to its cell key and delegates to the cell overload.
        return RemoveAttachmentServer(anchorPosition.GetCell(), createRefundItem);
    }

    public override ItemObject RemoveAttachmentServer(long cell, bool createRefundItem)
    {

        // Peers are not notified while a save is loading.
        if (!GameSerializer.Instance.IsLoading)
        {
            this.RPC("RemoveAttachmentRPC", uLink.RPCMode.Others, cell);
        }
        ItemObject toReturn = RemoveAttachmentInternal(cell, createRefundItem);
        // Drops any pending property update for this cell, so no update is sent for an attachment
        // that no longer exists.
        _updatePropertiesThisFrame.Remove(cell);
        SetModified();
        return toReturn;
    }

    /// <summary>
    /// Returns null when there are no attachments, meaning nothing to save. An entry with a null
    /// Prefab still gets a blank StructureAttachment, which keeps Attachments aligned with
    /// AttachmentCount for ReadSerializationContainer.
    /// </summary>
    public StructureSerializationContainer GetSerializationContainer()
    {
        if (DeploymentData.Count == 0)
            return null;
        StructureSerializationContainer container = new StructureSerializationContainer();
        container.Position.Fill(transform.position);
        container.Rotation.Fill(transform.rotation);
        container.AttachmentCount = DeploymentData.Count;
        container.LastModified = _lastModified;
        for (int i = 0; i < DeploymentData.Count; i++)
        {
            StructureAttachment attachment = new StructureAttachment();
            container.Attachments.Add(attachment);
            AttachmentData d = DeploymentData[i];
            if (d.Prefab == null)
                continue;

            attachment.Identifier = d.Prefab.Identifier;
            attachment.Position.Fill(d.AttachmentPosition);
            attachment.Rotation.Fill(d.AttachmentRotation);
            attachment.Properties = d.Properties;
            attachment.Type = d.Prefab.LocalAttachmentPointType;
            attachment.LocalAttachmentIndex = d.LocalAttachmentIndex;
        }
        return container;
    }

    /// <summary>
    /// Static because each saved entry is routed by its position to whichever cell manager owns it,
    /// creating that manager if needed. Each entry is attached in batch mode, and non-default
    /// properties are reapplied afterwards.
    /// </summary>
    public static void ReadSerializationContainer(StructureSerializationContainer container, Version saveVersion)
    {
        for (var i = 0; i < container.AttachmentCount; ++i)
        {
            var entry = container.Attachments[i];
            var pos = entry.Position.V3;
            try
            {
                var structureManager = ConstructionManager.Instance.GetOrCreateStructureCellManager(pos) as StructureManagerServer;
                if (structureManager == null)
                {
                    Debug.LogError("StructureManagerServer was null? This should never happen!");
                    // A missing manager stops loading every remaining entry, not just this one.
                    break;
                }
                structureManager.BeginBatchMode(false);
                structureManager.AttachPassiveObjectServer(entry.Identifier, pos, entry.Rotation.Q, entry.Type, entry.LocalAttachmentIndex);
                // The removal-point cell is found again from the saved pose. Combined rotation =
                // entry rotation × attachment point rotation, and the start = position − combined
                // × point position. GetRemovalPoint then turns that into the key that
                // UpdateAttachmentServer expects.
                if (!entry.Properties.IsDefault)
                {
                    IConstructionAttachment attachment = ConstructionAttachmentManager.Instance.GetConstructionAttachmentWorkingInstance(entry.Identifier, entry.Type);
                    AttachmentPoint constructionPoint = attachment.GetLocalAttachmentPoints()[entry.LocalAttachmentIndex];
                    var posValue = entry.Position.V3;
                    var rotValue = entry.Rotation.Q;
                    Quaternion combined = rotValue * constructionPoint.Rotation;
                    Vector3 attachmentStart = posValue - combined * constructionPoint.Position;
                    long removalPoint = GetRemovalPoint(attachmentStart, combined, attachment);
                    structureManager.UpdateAttachmentServer(removalPoint, entry.Properties);
                }
                // Overwritten by every entry, so each touched manager ends up with the container's
                // timestamp.
                structureManager._lastModified = container.LastModified;
            }
            catch (Exception e)
            {
                // A failure in one entry is logged and the loop carries on with the next.
                Debug.LogException(e);
            }
        }
    }

    #endregion

    #region Runtime

    /// <summary>
    /// Updates Mesh for specified attachment
    /// </summary>
    public bool UpdateAttachmentServer(AttachmentData attachmentData)
    {
        if (!uLink.Network.isServer)
        {
            // Only logs; execution continues on the client.
            Debug.LogError("This should never be called on the client!");
        }
        AttachmentPoint? removalPoint = null;
        List<AttachmentPoint> attachmentPoints = attachmentData.Prefab.GetAttachmentPoints();
        for (var i = 0; i < attachmentPoints.Count; i++)
        {
            AttachmentPoint a = attachmentPoints[i];
            if (a.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                removalPoint = a;
                break;
            }
        }
        if (!removalPoint.HasValue)
        {
            Debug.LogError("Failed to find valid removal point!");
            return false;
        }
        var unsnappedPos = attachmentData.ObjectPosition;
        var unsnappedRot = attachmentData.ObjectRotation;
        var attachmentStart = removalPoint.Value;
        // The world position of the removal point is object position plus object rotation times
        // the local point. It is quantized so it matches the keys stored in AttachmentPoints.
        Vector3 queriedPosition = ConstructionUtilities.QuantizePosition(unsnappedPos + unsnappedRot*attachmentStart.Position);
        long removalKey = queriedPosition.GetCell();
        if (!ConstructionManager.Instance.AttachmentPoints[AttachmentPointTypeManager.Get("RemovalPoint")].ContainsKey(removalKey))
        {
            Debug.LogError("No removal point found at " + queriedPosition);
            DebugHelper.DrawCube(queriedPosition, Vector3.one * 0.125f, Quaternion.identity, Color.red, 500);
            return false;
        }
        if (attachmentData.Properties.Health == 0)
        {
            RemoveAttachmentServer(removalKey, false);
            EffectManagerServer.Instance.DestructionServer(attachmentData.ObjectPosition, attachmentData.Prefab.GetMaterialType());
            return true;
        }
        AttachmentProperties properties = attachmentData.Properties;
        StructureCommandBufferRow buffer = new StructureCommandBufferRow {
            Cell = removalKey,
            CommandType = StructureCommandBufferRow.ECommandType.Update,
            Properties = properties
        };
        // Clearing IsDefault makes ReadSerializationContainer reapply these properties when the
        // saved structure loads.
        attachmentData.Properties.IsDefault = false;
        BufferRows.AddLast(buffer);
        UpdateAttachmentInternal(buffer);
        if (GameSerializer.Instance.IsLoading)
            return false;
        // Keyed by cell, so several updates to one attachment in a frame collapse to the last one.
        _updatePropertiesThisFrame[removalKey] = properties;
        LoadBalancer.Instance.RegisterForLateUpdate(this);
        return false;
    }

    public void UpdateAttachmentServer(long cell, AttachmentProperties properties)
    {
        // Replaces the stored properties for the attachment at this cell and marks them dirty
        // through the base class.
        var data = GetAttachmentDataFromCell(cell);
        if (data != null)
        {
            data.Properties = properties;
        }
        SetAttachmentPropertiesDirty(data);
    }

    public void ForceColliderUpdate()
    {
        // Passing true forces the collider manager to rebuild its dirty meshes now.
        _colliderManager.RebuildDirtyMeshes(true);
    }

    /// <summary>
    /// Returns 1 when a decay hit was applied, otherwise 0. The gates run in order: decay enabled
    /// and attachments present, no owner stake here, enough time since the last modification, and
    /// enough time since the last hit. The interval is StructureDecayFrequency divided by the
    /// attachment count: 600 with 60 attachments gives a hit every 10 s, so each attachment
    /// averages one hit per 600.
    /// </summary>
    public override float SlowUpdate(float tickSizes)
    {
        if (!ConstructionManager.StructureDecayEnabled || DeploymentData.Count == 0)
            return 0;
        // Any owner stake at this position exempts the whole structure from decay.
        if (Singleton<ConstructionManager>.Instance.GetOwnerStake(transform.position))
            return 0;
        var utcTime = DateTimeX.ToUtcInt(DateTime.UtcNow);
        if (utcTime < (_lastModified + ConstructionManager.StructureDecayModifyTime))
            return 0;
        var frequency = ConstructionManager.StructureDecayFrequency / DeploymentData.Count;
        var time = Time.time;
        if (time - frequency < _lastDecay)
            return 0;
        var attachment = DeploymentData.Random();
        // Damage is drawn uniformly between the x and y of StructureDecayDamage.
        // UpdateAttachmentServer then either syncs the new health or removes the attachment at
        // zero.
        attachment.DoDamage(UnityEngine.Random.Range(ConstructionManager.StructureDecayDamage.x, ConstructionManager.StructureDecayDamage.y), 1f);
        UpdateAttachmentServer(attachment);
        _lastDecay = time;
        return 1;
    }

    protected override void SetModified()
    {
        // Refreshing this timestamp on removals and on load restarts the decay grace period.
        _lastModified = DateTimeX.ToUtcInt(DateTime.UtcNow);
    }

    public int GetLastModified()
    {
        return _lastModified;
    }
    #endregion

    #region RPC

    [RPC]
    public void RequestAuthCheck(uLink.NetworkMessageInfo info)
    {
        // Replies only to the requesting client, with its current build authorization.
        var hasAuth = GetPlayerAuth(info.sender);
        this.RPC("SendAuthCheck", info.sender, hasAuth);
    }

    /// <summary>
    /// A player with no identity is refused. Where no stake exists, anyone is allowed; otherwise
    /// the stake decides.
    /// </summary>
    private bool GetPlayerAuth(uLink.NetworkPlayer player)
    {
        PlayerIdentity identity = GameManager.Instance.GetIdentity(player);
        if (identity == null)
            return false;

        var stake = Singleton<ConstructionManager>.Instance.GetOwnerStake(transform.position);
        if (stake == null)
            return true;
        return stake.IsBuildAuthorized(identity, false);
    }

    #endregion
}
