/*
 * Server-side component for a placed structure. On network instantiation it registers a removal
 * attachment point at a grid cell, records its deployment time and registers itself with the
 * structure cell manager for its position. The removal cell reaches clients through a buffered
 * RegisterPoints RPC, and clients can ask for the deployment time through RequestDeployTime. Save
 * data holds only the owner's Steam ID, and a loaded structure gets a deployment time of -1.
 * Removal net-destroys the object and may build a refund item, which is the placement cost while
 * the structure is still inside the placement grace period.
 */
using UnityEngine;
using uLink;

[SDKScript]
[ScriptDoc("Defines a structure which can be constructed.")]
public class DynamicStructure : ConstructionAttachmentBase, IStructureManager, IComponentSerializable
{
    /// <summary>
    /// Grid cell of the world-space removal point; it stays 0 when the structure has no removal
    /// point.
    /// </summary>
    private long _attachmentCell;
    private StructureAttachmentDependency _attachmentDependency;
    /// <summary>
    /// Time.time at network instantiation, or -1 after loading from save, which keeps loaded
    /// structures out of the refund grace period.
    /// </summary>
    private float _deploymentTime = 0;

    /// <summary>
    /// Null after instantiation; it is set from save data or by StructureDeployer, and it is the
    /// only value SerializeForSave stores.
    /// </summary>
    public PlayerIdentity OwnerIdentity;

    public override void Awake()
    {
        base.Awake();
        _attachmentDependency = GetComponent<StructureAttachmentDependency>();
    }

    public void OnNetInstantiate()
    {
        InitializeAttachmentPoints();
        OwnerIdentity = null;
        _deploymentTime = Time.time;

        var structureManager = Singleton<ConstructionManager>.Instance.GetOrCreateStructureCellManager(transform.position) as StructureManagerServer;
        if (structureManager != null)
        {
            structureManager.RegisterDynamicObject(this);
        }
        else
        {
            Debug.LogError("StructureManager was null at " + transform.position);
        }
    }

    public void SerializeForSave(uLink.BitStream stream)
    {
        if (OwnerIdentity != null)
        {
            stream.WriteBoolean(true);
            stream.WriteUInt64(OwnerIdentity.SteamId.m_SteamID);
        }
        else
        {
            stream.WriteBoolean(false);
        }
    }

    private void InitializeAttachmentPoints()
    {
        var removePointPosition = GetRemovalPoint();

        if (!removePointPosition.HasValue)
        {
            return;
        }

        var structureRemovePoint = removePointPosition.Value;
        // Turns the local removal offset into world space: local (0,0,1) on a structure rotated 90
        // degrees about Y at (10,0,0) becomes (1,0,0) plus (10,0,0), which is (11,0,0).
        structureRemovePoint.Position = transform.rotation * structureRemovePoint.Position + transform.position;
        _attachmentCell = ConstructionUtilities.GetCell(structureRemovePoint.Position);
        Singleton<ConstructionManager>.Instance.RegisterAttachmentPoint(_attachmentCell, AttachmentPointTypeManager.Get("RemovalPoint"), this, ConstructionUtilities.GetRotationKey(Quaternion.identity), 8);

        // Dropping the earlier buffered RegisterPoints call first leaves one copy in the buffer,
        // so clients that join later receive only the current cell.
        RemoveRPCsByName("RegisterPoints");
        this.RPC("RegisterPoints", uLink.RPCMode.OthersBuffered, _attachmentCell);
    }

    public void DeSerializeForSave(uLink.BitStream stream)
    {
        _deploymentTime = -1;

        if (!stream.ReadBoolean())
        {
            return;
        }

        var steamId = stream.ReadUInt64();
        OwnerIdentity = Singleton<GameManager>.Instance.GetIdentity(steamId);

        if (OwnerIdentity == null)
        {
            Debug.LogWarning("Owner of structure not found in player data " + steamId);
        }
    }

    [RPC]
    public void RequestDeployTime(uLink.NetworkMessageInfo info)
    {
        // Replies only to the requester with the raw deployment time, which is -1 for structures
        // loaded from save.
        this.RPC("DeployTimeSync", info.sender, _deploymentTime);
    }

    public void OnNetDestroy()
    {
        // Mirrors InitializeAttachmentPoints, which registers the removal point only when one
        // exists.
        if (GetRemovalPoint().HasValue)
        {
            Singleton<ConstructionManager>.Instance.UnRegisterAllAttachmentPoints(_attachmentCell, AttachmentPointTypeManager.Get("RemovalPoint"));
        }

        // Uses the plain lookup rather than GetOrCreate, so destroying a structure does not create
        // a cell manager.
        var structureManager = Singleton<ConstructionManager>.Instance.GetStructureCellManager(transform.position) as StructureManagerServer;
        if (structureManager)
        {
            structureManager.DeRegisterDynamicObject(this);
        }
    }

    public ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem)
    {
        // The anchor position is ignored and cell 0 is forwarded; the cell overload does not use
        // its cell argument.
        return RemoveAttachmentServer(0, createRefundItem);
    }

    public ItemObject RemoveAttachmentServer(long cell, bool createRefundItem)
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);

        if (!createRefundItem)
        {
            return null;
        }

        // Example: if the grace period were 60 and deployment happened at Time.time 100, removal
        // at 130 gives 30 < 60, so the placement cost item and count are refunded; at 170, or with
        // deployment time -1, RefundItem and RefundAmount apply instead.
        var inGracePeriod = ConstructionConfiguration.PlacementProperties.ResourceCostItem && _deploymentTime > 0.0f &&
                                (Time.time - _deploymentTime) < ConstructionManager.StructurePlacementGracePeriod;
        var refundAmount = inGracePeriod ? ConstructionConfiguration.PlacementProperties.ResourceCostCount : ConstructionConfiguration.RefundAmount;
        var refundItem = inGracePeriod ? ConstructionConfiguration.PlacementProperties.ResourceCostItem : ConstructionConfiguration.RefundItem;

        // A zero or negative count yields no item, although the structure has already been
        // net-destroyed above.
        if (refundAmount <= 0)
        {
            return null;
        }

        return Singleton<GlobalItemManager>.Instance.CreateItem(refundItem, refundAmount);
    }

    public void AttachPassiveObjectServer(ConstructionAttachmentIdentifier identifier, Vector3 position, Quaternion rotation, ushort type, int localAttachmentIndex)
    {
        throw new System.NotSupportedException();
    }

    public void ForceThink()
    {
        // Runs the dependency's slow update with a zero tick once per required strike, so its
        // check runs RequiredStrikes times at once instead of over that many scheduled updates.
        if (_attachmentDependency)
            for (int i = 0; i < _attachmentDependency.RequiredStrikes; ++i)
            {
                _attachmentDependency.SlowUpdate(0);
            }
    }
}
