/*
 * Holds a sign's label on the server. Edits from clients pass authority, build-permission and
 * length checks, are cleaned, and are then rebroadcast to every client as a buffered
 * UpdateSignProxy RPC. The label is also saved and restored, and the sign is net-destroyed when
 * its stats publish a Die event.
 */
using UnityEngine;
using uLink;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using BitStream = uLink.BitStream;

#pragma warning disable CS0067

[UsedImplicitly]
public class SignServer : HurtMonoBehavior, IComponentSerializable {
    public string Label;
    private IUsable _usableBase;
    private EntityStats _stats;

    private void Awake()
    {
        _usableBase = gameObject.GetComponentByInterface<IUsable>();
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += StatsOnOnEventPublished;
    }

    private void StatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
        if (eventTypeEventData != null)
        {
            if (eventTypeEventData.EventType == EEntityEventType.Die)
            {
                Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            }
        }
    }

    public void OnNetInstantiate() {
        Label = string.Empty;
        Invalidate();
    }

    public void Invalidate() {
        // The old buffered label is removed first, so late joiners get only the current text.
        RemoveRPCsByName("UpdateSignProxy");
        RPC("UpdateSignProxy", RPCMode.AllBuffered, Label);
    }

    [uLink.RPC]
    private void UpdateSignServer(string value, NetworkMessageInfo info) {
        if (!HasAuthority(info.sender)) {
            Debug.Log("Client trying to do something its not allowed. 247");
            return;
        }

        // Build permission is enforced only where an ownership stake covers the sign's position;
        // elsewhere any sender who passes HasAuthority may edit.
        OwnershipStakeServer ownerStake = Singleton<ConstructionManager>.Instance.GetOwnerStake(transform.position);
        if (ownerStake != null) {
            PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
            if (identity != null && !ownerStake.IsBuildAuthorized(identity)) {
                Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Not Authorized", info.sender);
                return;
            }
        }

        // Labels longer than 100 characters are dropped outright rather than truncated.
        if (value.Length > 100) {
            return;
        }

        Label = ChatManagerServer.CleanupGeneral(value);
        Invalidate();
    }

    public void SerializeForSave(BitStream stream) {
        stream.Write<string>(Label, new object[0]);
    }

    public void DeSerializeForSave(BitStream stream) {
        Label = stream.ReadString();
        // The loaded label is pushed to clients immediately.
        Invalidate();
    }

    private bool HasAuthority(uLink.NetworkPlayer player) {
        GameObject entity = GameManagerUtilities.GetPlayerEntity(player);
        PlayerStatManager stats = entity.GetComponent<PlayerStatManager>();
        // Dead players are refused before the usable check is consulted.
        if (stats.Dead) {
            return false;
        }
        if (_usableBase == null) {
            Debug.LogError("User trying to get permissions on storage without usable");
            return false;
        }

        return _usableBase.IsAllowed(stats.RefCache.InteractServer);
    }
}
