/*
 * Fills a row of display slots with the items held in an item's storage component, and clears them
 * on hide. SetData returns false when the item has no such storage, and true otherwise.
 */
using UnityEngine;

public class TooltipNestedItems : TooltipPanelBase
{
    public DisplaySlotProxy[] NestedItemSlots;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.NestedItems;
    }

    public override void Hide()
    {
        foreach (DisplaySlotProxy displaySlotProxy in this.NestedItemSlots)
        {
            displaySlotProxy.Slot.Clear();
        }
        base.Hide();
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        ItemComponentItemStorage storage = instance.GetComponent<ItemComponentItemStorage>(false);
        if (storage == null)
        {
            return false;
        }
        ItemObject[] nestedItems = storage.NestedItems;
        // The loop runs over slots, not items. With 3 items and 5 slots, slots 0-2 show items and
        // slots 3-4 are hidden. Items past the last slot are not shown.
        for (int i = 0; i < this.NestedItemSlots.Length; i++)
        {
            ItemObject itemObject = (nestedItems.Length <= i) ? null : nestedItems[i];
            if (itemObject != null)
            {
                this.NestedItemSlots[i].gameObject.SetActive(true);
                this.NestedItemSlots[i].Slot.SetItem(itemObject);
            }
            else
            {
                this.NestedItemSlots[i].gameObject.SetActive(false);
            }
        }
        return true;
    }
}
