/*
 * Abstract base that owns the attachments of one structure. Each attachment is a shared
 * working-instance prefab, briefly posed at a quantized cell. It is recorded in DeploymentData,
 * indexed by its removal-point cell in RemovalPoints, and its attachment points are registered
 * with ConstructionManager. The IStructureComponent instances found on the same GameObject are
 * told about attaches, removals, property changes and batch mode. Buffered commands in BufferRows
 * run only after ProcessCommandBuffer has been called. Server-side attaches run at once and are
 * sent to other peers by RPC.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;
using Object = UnityEngine.Object;

[SDKScript]
public abstract class StructureManager : SlowUpdaterRefTracked<StructureManager>, IStructureManager
{
    [NonSerialized]
    public StructureManagerCollider Collider;

    /// <summary>
    /// Every attached AttachmentData, in the order it was attached.
    /// </summary>
    public readonly List<AttachmentData> DeploymentData;
    /// <summary>
    /// Maps removal-point cells to their attachment. This is the only index used to find an
    /// attachment for removal or update.
    /// </summary>
    protected readonly Dictionary<long, AttachmentData> RemovalPoints;
    private bool _hasInitialized;
    /// <summary>
    /// FIFO of pending commands, consumed from the front by FlushQueue.
    /// </summary>
    protected readonly LinkedList<StructureCommandBufferRow> BufferRows;
    /// <summary>
    /// The Structure entry is rebuilt from the components whenever it is read through
    /// GetBuildLimitCost.
    /// </summary>
    protected Dictionary<EStructureCostType, uint> StructureCosts;
    protected bool _isBatchMode;
    private List<IStructureComponent> _components;

    protected StructureManager()
    {
        DeploymentData = new List<AttachmentData>();
        RemovalPoints = new Dictionary<long, AttachmentData>();
        BufferRows = new LinkedList<StructureCommandBufferRow>();
        StructureCosts = new Dictionary<EStructureCostType, uint>(new EStructureCostTypeComparer());
    }

    public virtual void Awake()
    {
        // Components are collected once, so components added later are never notified.
        _components = new List<IStructureComponent>(gameObject.GetComponentsByInterface<IStructureComponent>());
        Collider = GetComponent<StructureManagerCollider>();
        _hasInitialized = false;
        _isBatchMode = false;
    }

    public int Cell;

    protected void FlushQueue(int maxItems)
    {
        // Until ProcessCommandBuffer runs, commands stay buffered and nothing is executed.
        if (!_hasInitialized)
        {
            return;
        }

        for (var i = 0; i < maxItems + 1; i++)
        {
            if (BufferRows.Count == 0)
            {
                return;
            }

            var command = BufferRows.First.Value;
            BufferRows.RemoveFirst();

            // Removals run without a refund. Any type that is neither Removal nor Attachment is
            // treated as a property update.
            if (command.CommandType == StructureCommandBufferRow.ECommandType.Removal)
            {
                RemoveAttachmentInternal(command.Cell, false);
            }
            else if (command.CommandType == StructureCommandBufferRow.ECommandType.Attachment)
            {
                AttachInternal(command);
            }
            else
            {
                UpdateAttachmentInternal(command);
            }
        }
    }

    // Buffer a command to be attached
    public void AttachPassiveObjectServer(ConstructionAttachmentIdentifier identifier, Vector3 position,
        Quaternion rotation, ushort type, int localAttachmentIndex = 0)
    {
        // The identifier and type must resolve to a StaticConstructionAttachment. Otherwise the
        // cast yields null and AttachInternal fails when it reads prefab.gameObject.
        var attachmentPrefab = Singleton<ConstructionAttachmentManager>.Instance.GetConstructionAttachmentWorkingInstance(identifier, type) as StaticConstructionAttachment;
        
        var commandRow = new StructureCommandBufferRow
        {
            Cell = ConstructionUtilities.GetCell(position),
            CommandType = StructureCommandBufferRow.ECommandType.Attachment,
            LocalAttachmentIndex = (byte) localAttachmentIndex,
            Prefab = attachmentPrefab,
            RotationKey = ConstructionUtilities.GetRotationKey(rotation),
            Type = type
        };

        // Runs immediately instead of being buffered.
        var attachmentData = AttachInternal(commandRow);
        if (attachmentData != null)
        {
            // No RPC is sent while a save is loading.
            if (!Singleton<GameSerializer>.Instance.IsLoading)
            {
                // Sends the cell and rotation key instead of raw vectors, so peers rebuild from
                // the same quantized values.
                this.RPC("AP",
                            uLink.RPCMode.Others,
                            identifier,
                            ConstructionUtilities.GetCell(position),
                            ConstructionUtilities.GetRotationKey(rotation),
                            (byte)localAttachmentIndex,
                            type);
            }
        }
        else
        {
            // A null result, from a bad local index or a duplicate removal point, becomes an
            // exception, and SetModified is not reached.
            throw new Exception("Attaching prefab failed");
        }

        SetModified();
    }

    public abstract ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem);
    public abstract ItemObject RemoveAttachmentServer(long cell, bool createRefundItem);

    protected abstract void SetModified();

    // Un-render and remove an attachment
    protected ItemObject RemoveAttachmentInternal(long cell, bool refundItem)
    {
        // The cell must be a removal-point cell. Any other cell returns null before anything
        // changes.
        var attachment = GetAttachmentDataFromCell(cell);
        if (attachment != null)
        {
            // Points are unregistered first, then the index entry and list entry are dropped, and
            // last each component is notified.
            RemoveAttachmentsForDeploymentData(attachment);

            RemovalPoints.Remove(cell);
            if (!DeploymentData.Remove(attachment))
            {
                Debug.Log("Failed to remove deploymentData");
            }

            for (int i = 0; i < _components.Count; i++)
            {
                _components[i].RemoveAttachment(attachment);
            }
        }
        else
        {
            return null;
        }

        // Clients remove locally but never create a refund.
        if (!uLink.Network.isServer)
        {
            return null;
        }

        var constructionAttachmentProperties = attachment.Prefab.GetConstructionAttachmentProperties();


        // The grace check needs a nonzero DeployTime. With a grace period of, say, 5 seconds and
        // DeployTime 100, time 103 is in grace and returns ResourceCostCount of the placement cost
        // item, while time 106 returns RefundAmount of RefundItem. A DeployTime of 0 is never in
        // grace.
        var inGracePeriod = attachment.Properties.DeployTime > 0 && (Time.time - attachment.Properties.DeployTime) < ConstructionManager.StructurePlacementGracePeriod;
        if (refundItem && attachment.Prefab != null && ((!inGracePeriod && constructionAttachmentProperties.RefundItem != null) || (inGracePeriod && constructionAttachmentProperties.PlacementProperties.ResourceCostItem != null)))
        {
            return inGracePeriod ?
                Singleton<GlobalItemManager>.Instance.CreateItem(constructionAttachmentProperties.PlacementProperties.ResourceCostItem, constructionAttachmentProperties.PlacementProperties.ResourceCostCount) :
                Singleton<GlobalItemManager>.Instance.CreateItem(constructionAttachmentProperties.RefundItem, constructionAttachmentProperties.RefundAmount);
        }

        return null;
    }

    /// <summary>
    /// Rotates the prefab's local removal point by the placement rotation, adds the placement point
    /// and converts the result to a cell. A prefab without a removal point is logged and yields
    /// long.MaxValue.
    /// </summary>
    public static long GetRemovalPoint(Vector3 placementPoint, Quaternion placementRotation,
        IConstructionAttachment attachment)
    {
        var removalPoint = attachment.GetRemovalPoint();
        if (!removalPoint.HasValue)
        {
            Debug.LogError("Failed to find removal point!");
            return long.MaxValue;
        }

        var removalPointPosition = (placementRotation*removalPoint.Value.Position) + placementPoint;
        return ConstructionUtilities.GetCell(removalPointPosition);
    }

    /// <summary>
    /// Returns true when the removal cell is already indexed by this structure, or when
    /// ConstructionManager has any RemovalPoint registered there. Any exception counts as a
    /// duplicate, so the attach is refused.
    /// </summary>
    private bool HasDuplicateRemovalPoint(Vector3 placementPoint, Quaternion placementRotation,
        StaticConstructionAttachment attachment)
    {
        try
        {
            var removalCell = GetRemovalPoint(placementPoint, placementRotation, attachment);
            if (RemovalPoints.ContainsKey(removalCell))
            {
                return true;
            }

            if (
                Singleton<ConstructionManager>.Instance.AttachmentPoints[
                    AttachmentPointTypeManager.Get("RemovalPoint")].ContainsKey(removalCell))
            {
                return true;
            }
        }
        catch (Exception)
        {
            Debug.LogError("Exception while trying to check for duplicate removal point");
            return true;
        }

        return false;
    }

    // Add AttachmentData, register AttachmentPoints, render
    protected AttachmentData AttachInternal(StructureCommandBufferRow commandRow)
    {
        var prefab = commandRow.Prefab;
        // The pose is rebuilt from the cell and rotation key, not taken from the caller's vectors.
        var position = ConstructionUtilities.GetVectorFromCell(commandRow.Cell);
        var rotation = ConstructionUtilities.GetQuaternionFromKey(commandRow.RotationKey);
        var localAttachmentPointIndex = commandRow.LocalAttachmentIndex;

        if (!prefab.gameObject.activeInHierarchy)
        {
            prefab.gameObject.SetActive(true);
        }

        position = ConstructionUtilities.QuantizePosition(position);
        rotation = ConstructionUtilities.QuantizeRotation(rotation);

        var localAttachmentPoints = prefab.GetLocalAttachmentPoints();
        // The index is a byte, so only the upper bound needs checking.
        if (localAttachmentPointIndex >= localAttachmentPoints.Count)
        {
            Debug.LogError(string.Format("Local attachment index {0} was greater than count {1}.", localAttachmentPointIndex, localAttachmentPoints.Count), commandRow.Prefab);
            return null;
        }
        var localAttachmentPoint = localAttachmentPoints[localAttachmentPointIndex];
        
        // Offsets the object so that its chosen local point sits on the cell position. For
        // example, with identity rotations, a local point at (0,1,0) and a cell position of
        // (5,0,5), the object goes to (5,-1,5).
        var finalRotation = rotation*localAttachmentPoint.Rotation;
        var finalPosition = (position) - (finalRotation*localAttachmentPoint.Position);

        if (HasDuplicateRemovalPoint(finalPosition, finalRotation, prefab))
        {
            DebugHelper.DrawCube(finalPosition, 0.125f * Vector3.one, Quaternion.identity, Color.red, 400f);
            Debug.LogError(string.Format("Duplicate removal point found at {0}, aborting passive object: {1}", finalPosition, prefab.gameObject.name));
            return null;
        }

        // The working instance is posed and parented before components run, because they read its
        // world transform.
        prefab.transform.position = finalPosition;
        prefab.transform.rotation = finalRotation;
        prefab.transform.parent = transform;

        var deployData = new AttachmentData
        {
            Prefab = prefab,
            Structure = this,
            AttachmentPosition = position,
            AttachmentRotation = rotation,
            ObjectPosition = finalPosition,
            ObjectRotation = finalRotation,
            LocalAttachmentIndex = localAttachmentPointIndex,
            CommandRow = commandRow,
            MeshColliderAttachments = new List<OriginalColliderMeshData>(),
            MeshRendererAttachments = new List<OriginalRenderMeshData>(),
        };
        
        // Without row properties, deployData keeps AttachmentData's default Properties.
        if (commandRow.Properties != null)
        {
            deployData.Properties = commandRow.Properties;
        }

        DeploymentData.Add(deployData);

        // The data is added to the list before its points are registered, which also fills
        // RemovalPoints.
        AddAttachmentPoints(deployData);
        
        // Components must not move the working instance, and any change to it is logged as an
        // error.
        var positionMarker1 = prefab.transform.position;
        var rotationMarker1 = prefab.transform.rotation;

        for (int i = 0; i < _components.Count; i++)
        {
            _components[i].AttachAttachment(deployData, prefab);
        }

        var positionMarker2 = prefab.transform.position;
        var rotationMarker2 = prefab.transform.rotation;
        
        if (positionMarker1 != positionMarker2) Debug.LogError("Position was changed during rebuild!");
        if (rotationMarker1 != rotationMarker2) Debug.LogError("Rotation was changed during rebuild!");


        // In batch mode the instance stays active. EndBatchMode later disables all working
        // instances at once.
        if (!_isBatchMode)
        {
            prefab.gameObject.SetActive(false);
        }

        prefab.transform.parent = null;

        // Only non-default properties are pushed to the components.
        if (!deployData.Properties.IsDefault)
        {
            SetAttachmentPropertiesDirty(deployData);
        }
        
        Oxide.Core.Interface.CallHook("OnStructureBuilt", deployData);

        return deployData;
    }

    /// <summary>
    /// For each point: the cell comes from the object pose; the rotation key is object rotation
    /// times point rotation, just the object rotation if RotationAgnostic, and identity for
    /// RemovalPoint types, which overrides both. Every removal-point cell of a prefab indexes the
    /// same data.
    /// </summary>
    private void AddAttachmentPoints(AttachmentData deployData)
    {
        var attachmentPoints = deployData.Prefab.GetAttachmentPoints();

        // It's possible for a prefab to not have any attachment points..
        if (attachmentPoints == null)
        {
            return;
        }

        for (int i = 0; i < attachmentPoints.Count; i++)
        {
            var attachmentPoint = attachmentPoints[i];

            var pointRotation = deployData.ObjectRotation*attachmentPoint.Rotation;
            if (attachmentPoint.RotationAgnostic)
            {
                pointRotation = deployData.ObjectRotation;
            }

            if (attachmentPoint.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                pointRotation = Quaternion.identity;
            }

            var position = (deployData.ObjectRotation*attachmentPoint.Position) + deployData.ObjectPosition;
            var cell = ConstructionUtilities.GetCell(position);

            if (attachmentPoint.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                RemovalPoints[cell] = deployData;
            }

            Singleton<ConstructionManager>.Instance.RegisterAttachmentPoint(
                cell,
                attachmentPoint.Type,
                this,
                ConstructionUtilities.GetRotationKey(pointRotation), 
                attachmentPoint.Weight);
        }
    }

    /// <summary>
    /// Recomputes each point's cell, type, rotation key and weight the same way AddAttachmentPoints
    /// does, so the unregister calls match the registrations.
    /// </summary>
    private void RemoveAttachmentsForDeploymentData(AttachmentData deployData)
    {
        var attachmentPoints = deployData.Prefab.GetAttachmentPoints();

        if (attachmentPoints == null)
        {
            return;
        }

        if (Oxide.Core.Interface.CallHook("OnStructureRemove", deployData) != null)
        {
            return;
        }

        for (int i = 0; i < attachmentPoints.Count; i++)
        {
            var attachmentPoint = attachmentPoints[i];

            var pointRotation = deployData.ObjectRotation*attachmentPoint.Rotation;
            if (attachmentPoint.RotationAgnostic)
            {
                pointRotation = deployData.ObjectRotation;
            }

            if (attachmentPoint.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                pointRotation = Quaternion.identity;
            }

            var position = (deployData.ObjectRotation*attachmentPoint.Position) + deployData.ObjectPosition;
            var cell = ConstructionUtilities.GetCell(position);
            if (attachmentPoint.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                RemovalPoints[cell] = deployData;
            }

            Singleton<ConstructionManager>.Instance.UnRegisterAttachmentPoint(
                cell,
                attachmentPoint.Type,
                ConstructionUtilities.GetRotationKey(pointRotation),
                attachmentPoint.Weight
                );
        }
    }

    protected AttachmentData GetAttachmentDataFromCell(long cell)
    {
        AttachmentData data;
        if (RemovalPoints.TryGetValue(cell, out data))
        {
            return data;
        }

        // A miss is logged only outside batch mode.
        if (!_isBatchMode)
        {
            Debug.LogError(string.Format("Failed to find attachment datan at cell {0} ({1})", cell,
                ConstructionUtilities.GetVectorFromCell(cell)));
        }

        return null;
    }

    /// <summary>
    /// Enables FlushQueue for the rest of this object's life and drains every row buffered so far.
    /// </summary>
    public void ProcessCommandBuffer()
    {
        _hasInitialized = true;
        FlushQueue(BufferRows.Count);
    }

    protected void UpdateAttachmentInternal(StructureCommandBufferRow row)
    {
        var attachment = GetAttachmentDataFromCell(row.Cell);

        if (attachment != null)
        {
            // Properties are replaced whole, then every component is told. Rows for unknown cells
            // are dropped.
            attachment.Properties = row.Properties;
            SetAttachmentPropertiesDirty(attachment);
        }
    }

    protected void SetAttachmentPropertiesDirty(AttachmentData attachmentData)
    {
        for (int i = 0; i < _components.Count; i++)
        {
            _components[i].InvalidateStructureProperties(attachmentData);
        }
    }

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();

        // Clears the local records only. Points registered with ConstructionManager are not
        // unregistered here.
        DeploymentData.Clear();
        RemovalPoints.Clear();
    }

    public virtual void BeginBatchMode(bool networkNotify = false)
    {
        // Components switch into batch mode before the flag is set. EndBatchMode reverses the
        // order, clearing the flag first.
        for (int i = 0; i < _components.Count; i++)
        {
            _components[i].SetBatchMode(true);
        }

        _isBatchMode = true;

        if (networkNotify)
        {
            this.RPC("BeginBatchModeRPC", uLink.RPCMode.Others);
        }
    }

    public virtual void EndBatchMode(bool networkNotify = false)
    {
        _isBatchMode = false;

        for (int i = 0; i < _components.Count; i++)
        {
            _components[i].SetBatchMode(false);
        }

        // Disables the working instances that batch-mode attaches left active.
        Singleton<ConstructionAttachmentManager>.Instance.DisableAllWorkingInstances();

        if (networkNotify)
        {
            this.RPC("EndBatchModeRPC", uLink.RPCMode.Others);
        }
    }

    public bool IsTooComplex(EStructureCostType type)
    {
        return GetBuildLimitCost(type) > ConstructionManager.StructureCostLimits[type];
    }

    public void RecalculateRenderCostCache()
    {
        uint renderCost = 0;

        for (int i = 0; i < _components.Count; i++)
        {
            renderCost += _components[i].GetRenderCost();
        }

        StructureCosts[EStructureCostType.Structure] = renderCost;
    }

    /// <summary>
    /// The hit collider's parent must be a structure's transform, and only mesh colliders can be
    /// mapped. The triangle index is resolved to an attachment by the structure's collider.
    /// </summary>
    public static AttachmentData GetAttachment(HitInfo raycastHit)
    {
        var structure = raycastHit.Collider.transform.parent;

        if (structure == null)
        {
            return null;
        }

        var structureManager = GetByTransform(structure);
        if (structureManager == null)
        {
            return null;
        }

        var meshCollider = raycastHit.Collider as MeshCollider;
        if (meshCollider == null)
        {
            Debug.LogError("Structure Manager has a collider that isn't a MeshCollider somehow?");
            return null;
        }

        return structureManager.Collider.GetAttachmentDataFromTri(meshCollider, raycastHit.TriangleIndex);
    }

    public float GetBuildLimitCost(EStructureCostType type)
    {
        // A missing type is seeded with 0. The Structure type is recalculated on each read, while
        // other types are returned as they are stored.
        if (!StructureCosts.ContainsKey(type))
        {
            StructureCosts[type] = 0;
        }

        if (type == EStructureCostType.Structure)
        {
            RecalculateRenderCostCache();
        }

        return StructureCosts[type];
    }

    public int GetAttachmentCount()
    {
        if (DeploymentData == null)
        {
            return 0;
        }

        return DeploymentData.Count;
    }

    public bool IsBatchMode()
    {
        return _isBatchMode;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
