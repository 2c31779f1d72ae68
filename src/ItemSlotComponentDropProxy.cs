/*
 * Forwards drag and drop pointer events received on a child object to the ItemSlotDragger on its
 * direct parent, so the child still drives the slot's dragging. Drag-end notifications go on to
 * the owning slot when that slot can receive them.
 */
using UnityEngine.EventSystems;

public class ItemSlotComponentDropProxy : ItemSlotComponent, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IItemSlotDragReceiver
{
    ItemSlotDragger _draggerProxy;

    protected override void Initialise()
    {
        // Only the direct parent is searched, unlike Slot, so the proxy must sit right under the
        // object that ItemSlot gives an ItemSlotDragger in Awake.
        _draggerProxy = transform.parent.GetComponent<ItemSlotDragger>();
    }

    protected override void OnInvalidated()
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _draggerProxy.OnBeginDrag(eventData);
    }
    public void OnDrag(PointerEventData eventData)
    {
        _draggerProxy.OnDrag(eventData);
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        _draggerProxy.OnEndDrag(eventData);
    }
    public void OnDrop(PointerEventData eventData)
    {
        _draggerProxy.OnDrop(eventData);
    }

    public void OnItemDragEnded(ItemSlot producer, Coord dropOffset)
    {
        // A slot that does not accept drag results ignores the drop.
        var receiver = Slot as IItemSlotDragReceiver;
        if (receiver != null)
        {
            receiver.OnItemDragEnded(producer, dropOffset);
        }
    }
}
