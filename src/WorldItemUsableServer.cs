/*
 * Handles pickup of a world item and keeps its interaction display in step with the item it holds.
 * On use, it gives all of the inventory to the player and net-destroys the object, unless the
 * Oxide "OnItemPickup" hook returns non-null, which cancels the pickup. Every inventory
 * invalidation re-syncs the display data from slot 0.
 */
using UnityEngine;
using UnityEngine.Events;

public class WorldItemUsableServer : HurtMonoBehavior
{
    private Inventory _storage;
    private BaseUsableDevice _usable;
    public UnityAction UseActivatedServer;

    public void Start()
    {
        _storage = GetComponent<Inventory>();
        _storage.Invalidated += StorageOnInvalidated;

        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;
        UpdateDisplayData();
    }

    private void OnBeginUseEvent(WorldItemInteractServer player)
    {
        if (_storage == null)
            _storage = GetComponent<Inventory>();

        if (Oxide.Core.Interface.CallHook("OnItemPickup", _storage, player) != null)
            return;

        _storage.GiveAllTo(player.GetComponent<Inventory>());
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    private void StorageOnInvalidated(Inventory sender)
    {
        UpdateDisplayData();
    }

    private void UpdateDisplayData()
    {
        // When slot 0 is empty, the previous ItemId and stack size stay in place, but the verb is
        // still set and the data still synced.
        ItemObject itemObject = _storage.GetSlot(0);
        _usable.DisplayData.InteractionVerb = EInteractionVerb.ItemIconDefer;
        if (itemObject != null)
        {
            _usable.DisplayData.ItemId = itemObject.ItemId;
            _usable.DisplayData.ItemStackSize = itemObject.StackSize;
        }
        _usable.SyncDisplayData();
    }
}
