/*
 * Server side of the door: a use toggles it only when the user has authority, no move is in
 * progress, and any ownership stake at the door's position authorizes them. Each state change is
 * then sent to the other peers.
 */
using UnityEngine;
using uLink;

public class DoorPillboxServer : DoorPillbox
{
    BaseUsableDevice _usable;

    void Awake()
    {
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;
    }

    private void OnBeginUseEvent(WorldItemInteractServer usedBy)
    {
        if (!this.HasAuthority(usedBy.Owner))
        {
            return;
        }
        if (IsMoving)
        {
            return;
        }
        var stake = Singleton<ConstructionManager>.Instance.GetOwnerStake(this.transform.position);
        if (stake != null && !stake.IsDoorAuthorized(usedBy.OwnerIdentity, true))
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Not Authorized", usedBy.Owner);
            return;
        }
        this.SetState(!this.IsOpen);
    }

    protected override void OnStateSet(bool open)
    {
        base.OnStateSet(open);
        // Dropping the earlier buffered DOP first leaves only the latest state for peers that join
        // later.
        this.RemoveRPCsByName("DOP");
        this.RPC("DOP", uLink.RPCMode.OthersBuffered, open, uLink.NetworkTime.serverTime);
    }

}
