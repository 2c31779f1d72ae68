/*
 * Opens and closes a shack's door on the server, but only for the shack's owner; any other user
 * gets a not-authorized alert.
 */
using uLink;

public class ShackDoorServer : DoorSingleServer {
    private ShackDynamicServer _shack;

    protected override void Awake()
    {
        base.Awake();

        _shack = GetComponent<ShackDynamicServer>();
    }

    protected override void OnBeginUseEvent(WorldItemInteractServer usedBy)
    {
        if (!HasAuthority(usedBy.Owner))
        {
            return;
        }

        // Owner identity is checked after the general authority check, so both must pass before
        // the door state flips.
        if (usedBy.OwnerIdentity != _shack.Owner)
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Not Authorized", usedBy.Owner);
            return;
        }

        LastUsedBy = usedBy.Owner;
        SetState(!IsOpen);
    }
}
