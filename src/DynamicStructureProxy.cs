using System;
using uLink;
using UnityEngine;

[ScriptDoc("Defines a client side version of a structure which can be constructed.")]
public class DynamicStructureProxy : HurtMonoBehavior, IStructureManager
{
    private long _attachmentCell;

    [ScriptDoc("Defines the mesh rendering for the structures.")]
    public MeshTransform Visualisation;
    private float _deployTime;
    private float _lastDeployTimeRequest;

    public void OnNetDestroy()
    {
        Singleton<ConstructionManager>.Instance.UnRegisterAllAttachmentPoints(_attachmentCell, AttachmentPointTypeManager.Get("RemovalPoint"));
        Singleton<AttachmentProximityManager>.Instance.UnRegisterAttachmentPoint(_attachmentCell, AttachmentPointTypeManager.Get("RemovalPoint"));
    }

    public void OnNetInstantiate()
    {
        _deployTime = -1;
    }

    public float GetDeployTime()
    {
        // Example: calls at Time.time 12, 14 and 18 send requests at 12 and 18 only, and each call
        // returns whatever the last DeployTimeSync delivered.
        if(Time.time - _lastDeployTimeRequest > 5)
        {
            this.RPC("RequestDeployTime", uLink.NetworkPlayer.server);
            _lastDeployTimeRequest = Time.time;
        }
        return _deployTime;
    }

    [RPC]
    public void DeployTimeSync(float deployTime)
    {
        _deployTime = deployTime;
    }

    public long GetRemovalCell()
    {
        return _attachmentCell;
    }

    [RPC]
    private void RegisterPoints(long cell)
    {
        // Stores the cell first so GetRemovalCell and OnNetDestroy use the same cell that was
        // registered.
        _attachmentCell = cell;
        Singleton<ConstructionManager>.Instance.RegisterAttachmentPoint(_attachmentCell, AttachmentPointTypeManager.Get("RemovalPoint"), this, ConstructionUtilities.GetRotationKey(Quaternion.identity), 8);
    }

    #region IStructureManager

    public ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem)
    {
        throw new System.NotSupportedException();
    }

    public ItemObject RemoveAttachmentServer(long cell, bool createRefundItem)
    {
        throw new System.NotSupportedException();
    }

    public void AttachPassiveObjectServer(ConstructionAttachmentIdentifier identifier, Vector3 position, Quaternion rotation, ushort type, int localAttachmentIndex)
    {
        throw new System.NotSupportedException();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    #endregion
}
