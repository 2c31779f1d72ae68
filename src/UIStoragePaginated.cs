/*
 * Draws only the rows of an inventory near the current scroll position, padding above and below
 * with two layout elements so the scroll content keeps its full height. Rebuild runs on enable and
 * on each scroll change. It works out the visible row window, binds pooled slots to those indices
 * and returns the surplus slots to the pool.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIStoragePaginated : UIStorage
{
    private VerticalLayoutGroup _vertLayout;
    public LayoutElement UpperBuffer;
    public LayoutElement LowerBuffer;

    public float ViewportHeight = 250;
    public int RowCount = 4;

    public void OnEnable()
    {
        Rebuild();
    }

    public void OnScrollChanged()
    {
        Rebuild();
    }

    protected override void Rebuild()
    {
        if (!Initialized)
            Initialize();

        // Nothing is drawn until a storage is bound, which covers OnEnable running before
        // SetStorage.
        if (TargetStorage == null)
            return;

        CurrentCapacity = TargetStorage.Capacity;

        MinSlot = Math.Min(MinSlotAssigned, CurrentCapacity);
        MaxSlot = Math.Min(MaxSlotAssigned, CurrentCapacity);

        SlotLayout.spacing = Vector2.zero;
        SlotLayout.constraintCount = TargetStorage.ColumnCount;
        SlotLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;

        int elementsPerRow = TargetStorage.ColumnCount;
        int rowsToDraw = RowCount;
        int totalSlots = MaxSlot - MinSlot;
        
        // Row count is worked out from ColumnCount per row plus one spare row.
        int oneScreenHeightRowCount = Mathf.CeilToInt(totalSlots / (float)elementsPerRow) + 1;
        float currentCellHeightPlusSpacing = SlotLayout.cellSize.y + SlotLayout.spacing.y;

        float totalHeightNeeded = oneScreenHeightRowCount * currentCellHeightPlusSpacing;
        int minSlot, maxSlot;
        float viewportAvailable = totalHeightNeeded - ViewportHeight;

        // We need scrolling
        if (viewportAvailable > 0)
        {
            // Scrollbar value 1 maps to position 0, which shows the first rows.
            float scrollbarPosition = 1 - Scrollbar.value;
            // For example, 40 slots in 5 columns give 9 rows, and with cells 50 high the 450
            // needed exceed the 250 viewport. At scrollbar value 0.5, minRow is floor(0.5 * 5) = 2
            // and maxRow is 7, and the shift then sets minRow to 1. With MinSlot 0 that draws
            // slots 5 to 34, with 50 of padding above and 50 below.
            int minRow = Mathf.FloorToInt(scrollbarPosition * (oneScreenHeightRowCount - rowsToDraw));

            minRow = Math.Max(0, minRow);
            int maxRow = minRow + rowsToDraw + 1; // +1 avoids "1 row left " calculations for last n rows
            maxRow = Math.Min(oneScreenHeightRowCount, maxRow);
            minRow = Mathf.Min(minRow, (maxRow - rowsToDraw) - 2); // shift window when closer to the end
            minRow = Math.Max(0, minRow);

            minSlot = minRow * elementsPerRow;
            maxSlot = minSlot + (maxRow - minRow) * elementsPerRow;

            UpperBuffer.minHeight = minRow * currentCellHeightPlusSpacing;
            LowerBuffer.minHeight = ((1 * oneScreenHeightRowCount) - (maxRow + 1)) * currentCellHeightPlusSpacing;
        }

        // We don't need scrolling
        else
        {

            UpperBuffer.minHeight = 0;
            LowerBuffer.minHeight = 0;

            minSlot = 0;
            // Without scrolling, every slot of the range is drawn.
            maxSlot = MaxSlot;

        }

        int newSlotIndex = 0;
        for (int slot = MinSlot + minSlot; 
            slot < Math.Min(MaxSlot, MinSlot + maxSlot); 
            slot++)
        {
            if (ItemSlots.Count <= newSlotIndex)
            {
                var newItemSlot = GetNewItemSlot();
                if (newItemSlot == null)
                {
                    Debug.LogError("Failed to instantiate new ItemSlot!");
                    return;
                }
                ItemSlots.Add(newItemSlot);
            }

            InitialiseItemSlot(ItemSlots[newSlotIndex], slot);

            newSlotIndex++;
        }

        // Runs backwards because ReleaseItemSlot removes each slot from ItemSlots.
        for (int i = ItemSlots.Count - 1; i >= newSlotIndex; i--)
        {
            ReleaseItemSlot(ItemSlots[i]);
        }

        for (int i = 0; i < ItemSlots.Count; i++)
        {
            ItemSlots[i].Refresh(true);
        }

        // Forces the layout to apply now, so the buffer heights and new slots take effect in this
        // frame.
        Canvas.ForceUpdateCanvases();
    }

}
