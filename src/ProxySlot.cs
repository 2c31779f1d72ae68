/*
 * Slot that only shows a chosen item. Dropping an item onto it records that item, it never allows
 * taking, and it accepts items by slot type. SlotType and DefaultSprite are not serialized;
 * ProxySlotProxy copies them in when it creates the slot.
 */
using UnityEngine;

public class ProxySlot : BaseSlot, IItemSlotDragReceiver
{
    [System.NonSerialized] 
    public ESlotType SlotType;
    [System.NonSerialized]
    public Sprite DefaultSprite;

    protected override void Awake()
    {
        base.Awake();
        gameObject.AddComponent<ItemSlotDragger>();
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
        return false;
    }

    public override bool CanPut(IItemComponentObject item = null)
    {
        if (item == null)
            return false;
	
        // A null item is never accepted. ESlotType.None accepts any item; otherwise the item's
        // data provider must match the type.
        if (SlotType == ESlotType.None)
            return true;
	
        return item.GetDataProvider().IsSlotType(SlotType);
    }
    
    public override Sprite GetDefaultSprite()
    {
        return DefaultSprite ?? base.GetDefaultSprite();
    }

    public override int GetMaxStackSize()
    {
        // No stack limit applies to this slot.
        return int.MaxValue;
    }

    public override bool IsEmpty()
    {
        return Item == null;
    }

    public void OnItemDragEnded(ItemSlot producer, Coord dropOffset)
    {
        SetItem(producer.GetItem());
    }

    public override ItemSlotBuilder GetSlotBuilder()
    {
        if (SlotBuilderOverride != null)
            return SlotBuilderOverride;

        return GetUIBuilder().ProxySlot;
    }
}
