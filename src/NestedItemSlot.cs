/*
 * Slot view for one index of an item's nested storage. SetStorage ties it to the storage
 * component, the index and the owning item, and the storage config for that index decides whether
 * items can be taken or put. Dropping an item on it asks the server to inject the dragged item
 * into the owning item, rather than changing anything locally.
 */
using UnityEngine;

public class NestedItemSlot : BaseSlot, IItemSlotDragReceiver
{
    private ItemComponentItemStorage _storage;
    private int _slot;
    private ItemObject _parentItem;

    public void SetStorage(ItemComponentItemStorage storage, int slot, ItemObject item)
    {
        _storage = storage;
        _slot = slot;
        _parentItem = item;
    }

    public override int GetStackSize()
    {
        if (Item == null)
            return 0;

        return Item.StackSize;
    }

    public override ItemGeneratorAsset GetGenerator()
    {
        if (Item == null)
            return null;
        return Item.Generator;
    }

    public override ItemObject GetItem()
    {
        return Item;
    }

    public override bool CanTake()
    {
        // Before SetStorage is called, the slot refuses both taking and putting.
        if( _storage == null )
            return false;
	    
	    return _storage.StorageConfig.GetSlot(_slot).CanTake;
    }

    public override bool CanPut(IItemComponentObject itemComponentObject = null)
    {
        if (_storage == null)
            return false;

        StorageSlotConfig slotInfo = _storage.StorageConfig.GetSlot(_slot);
        return slotInfo.CanPut && slotInfo.CheckCompatability( itemComponentObject );
    }

    public override ItemSlotBuilder GetSlotBuilder()
    {
        return GetUIBuilder().NestedItemSlot;
    }

    public override int GetMaxStackSize()
    {
        if (Item == null || Item.Generator == null)
            return 0;
	    
	    return Item.Generator.DataProvider.MaxStackSize;
    }

    public override bool IsEmpty()
    {
        return Item == null;
    }

    public void OnItemDragEnded(ItemSlot producer, Coord dropOffset)
    {
        if (_storage == null)
            return;

        ItemObject item = producer.GetItem();
        Inventory sourceInventory = item.GetContainer();
        Inventory parentInventory = _parentItem.GetContainer();

        // Both the dragged item and the owning item must sit in an inventory, since the request
        // names the source inventory and is sent through the owner's.
        if (parentInventory == null || sourceInventory == null)
            return;

        if (_storage.CanAcceptItem(item))
        {
            // The request carries, in order, the source inventory's view ID, the owning item's ID
            // and the dragged item's ID.
            BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            stream.Stream.WriteHNetworkViewID(sourceInventory.networkView.viewID);
            stream.Stream.WriteInt32(_parentItem.ItemId);
            stream.Stream.WriteInt32(item.ItemId);
            parentInventory.RPCS("RPCInjectItem", uLink.RPCMode.Server, true, stream);
        }
    }
}
