/*
 * Seats a player in TargetObject's VehiclePassenger when they use this device, after a plugin hook
 * and a line-of-sight check. OnNetInstantiate must run first, since it caches that passenger
 * component and publishes the interaction verb.
 */
using Oxide.Core;
using UnityEngine;

[SDKScript]
public class VehicleUsable : BaseUsableDevice, IUsable
{
    VehiclePassenger _vehiclePosition;
    public Component TargetObject;
    public EInteractionVerb InteractionVerb;
    public Vector3 LocalCenterForSightCheck;

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        this._vehiclePosition = this.TargetObject.gameObject.GetComponent<VehiclePassenger>();
        this.DisplayData.InteractionVerb = this.InteractionVerb;
        this.SyncDisplayData(true);
    }

    public override void OnBeginUse(WorldItemInteractServer usedBy)
    {
        // A non-null result from the ICanEnterVehicle hook cancels entry without any alert.
        if (Interface.CallHook("ICanEnterVehicle", usedBy.OwnerIdentity.ConnectedSession, this.TargetObject.gameObject) != null)
        {
            return;
        }

        Vector3 worldSpaceCenter = this.transform.TransformPoint(LocalCenterForSightCheck);

        // The ray runs from one unit above the user to the sight-check point in world space. Any
        // terrain, construction or machine collider in between blocks entry; trigger colliders are
        // ignored.
        Vector3 lineOfSightStart = usedBy.transform.position + Vector3.up;
        Vector3 lineOfSightDir = worldSpaceCenter - lineOfSightStart;

        bool blockingCollider = Physics.Raycast(lineOfSightStart, lineOfSightDir, lineOfSightDir.magnitude, LayerMaskManager.TerrainConstructionsMachines, QueryTriggerInteraction.Ignore);
     
        if (blockingCollider)
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alets/Seat Full", usedBy.networkView.owner);
            return;
        }

        // On success, every client except the user's own receives EnterVehicle with the vehicle's
        // view ID. A false result sends an alert to the user alone.
        if (this._vehiclePosition.SetPassenger(usedBy.gameObject))
        {
            usedBy.RPC("EnterVehicle", uLink.RPCMode.OthersExceptOwner, this.TargetObject.HNetworkView().viewID);
        }
        else
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Seat Full", usedBy.networkView.owner);
        }
    }
}
