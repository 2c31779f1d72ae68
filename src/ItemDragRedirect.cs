/*
 * Drop target for machine UI. When an item slot is dropped here, it asks the current machine's
 * storage to take that item, passing the source slot and the MinSlot and MaxSlot range along.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemDragRedirect : HurtMonoBehavior, IDropHandler, IMachineUIComponent<IMachine>
{
    private Inventory _redirect;
    public int MinSlot = 0;
    public int MaxSlot = 9999;

    public ItemDragRedirect()
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Equals(null) also rejects objects that compare equal to null while the reference is
        // still set.
        if (eventData.pointerDrag == null || _redirect == null || _redirect.Equals(null))
        {
            return;
        }

        // Drags of anything other than an ItemSlot are ignored.
        ItemSlot itemSlot = eventData.pointerDrag.GetComponent<ItemSlot>();
        if (!itemSlot)
        {
            return;
        }

        _redirect.AutoMoveItem(itemSlot.Storage, itemSlot.GetSlotNumber(), MinSlot, MaxSlot);
    }

    public void SetTarget(IMachine target)
    {
        // SetTarget and Clear swap the storage that OnDrop uses. With no target, drops do nothing.
        _redirect = target.Storage;
    }

    public void Clear()
    {
        _redirect = null;
    }

    public void Invalidated()
    {
    }
}
