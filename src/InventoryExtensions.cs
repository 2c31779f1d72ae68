/*
 * Extension helpers over Inventory that map slot indices to grid coordinates and back, find the
 * anchor cell of multi-cell items, test free space, find and count items, and read per-slot
 * permissions from StorageConfig. They also decide whether a drag between two inventories can
 * insert, stack, apply an action, move or swap. The coordinate helpers shift indices by
 * UISlotOffset and wrap them by ColumnCount, and the space and move checks build on them together
 * with GetSlotOffset. IsReadOnly, CanPut and CanTake give the restrictive answer for a disabled
 * inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;
using Random = UnityEngine.Random;

public static partial class InventoryExtensions
{
    /// <summary>
    /// Fills each empty slot that has restrictions with a full stack from the first generator whose
    /// data provider matches the slot's first restriction. Unrestricted slots, occupied slots and
    /// slots with no matching generator are left alone.
    /// </summary>
    public static void FillWithDefaults(this Inventory storage)
    {
        var gens = Singleton<GlobalItemManager>.Instance.GetGenerators();

        for (var i = 0; i < storage.StorageConfig.Slots.Length; i++)
        {
            var slot = storage.StorageConfig.Slots[i];

            if (!slot.SlotRestrictions.Any())
            {
                continue;
            }

            var firstRestriction = slot.SlotRestrictions.First();

            if (storage.GetSlot(slot.SlotNumber) != null)
            {
                continue;
            }

            var itemGenerator = gens.Values.FirstOrDefault(x => x.DataProvider.IsSlotType(firstRestriction));

            if (itemGenerator == null)
            {
                continue;
            }

            // The stack is created at the generator's MaxStackSize, so a default-filled slot
            // starts full.
            var item = Singleton<GlobalItemManager>.Instance.CreateItem(itemGenerator, itemGenerator.DataProvider.MaxStackSize);

            storage.GiveItemServer(item, slot.SlotNumber, slot.SlotNumber, canFillReadonly:false);
        }

        // Invalidation is issued once after all slots are filled rather than once per item.
        storage.Invalidate(false);
    }

    // Returns the compare item if there is one, returns null if there isn't
    public static ItemObject GetCompareItem(this Inventory inventory, ItemObject item)
    {
        // Check to see if we're on the client
        if (!uLink.Network.isClient)
        {
            Debug.LogError("Client only");
            return null;
        }

        // If we're dealing with a blueprint (e.g. it is basically just a wrapper around an item)
        // then we need to unwrap the nested item and attempt to compare it
        if (item.IsBlueprint())
        {
            var comp = item.GetComponent<ItemComponentItemStorage>();
            // Because of this recursion, a blueprint is compared only through its first nested
            // item, so NestedItems must be non-empty here.
            return GetCompareItem(inventory, comp.NestedItems[0]);
        }

        // Attempt to find the equipped inventory that has the same slot types as the item we are passing in
        // Note that this assumes that equipped items that can be compared must be both valid and use the same slot type
        var compareSlots = item.GetDataProvider().OptionalSlotTypes;
        // The focused player's equipped slot index lets a slot qualify even when its item is not
        // flagged IsEquipped.
        var equippedSlot = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.EquipHandlerSim.GetEquippedSlotNumber();
        ItemObject compareItem = null;
        // The scan does not stop at the first match, so when several slots qualify, the one with
        // the highest index is returned.
        for (var i = 0; i < inventory.Capacity; i++)
        {
            var targetSlot = inventory.GetSlot(i);

            // Only compare the target item IF:
            // - The item we've passed isn't equal to itself
            // - The target item is equipped in the GDM
            // - We're attempting to compare against the actual slot we have equipped
            // - If the item itself is comparable
            if (targetSlot == null || item == targetSlot || (!targetSlot.IsEquipped && i != equippedSlot) || !targetSlot.IsComparable())
            {
                continue;
            }

            // If we happen to be on the blueprint, then we assume it ultimately is comparable against the wrapped nested item
            if (targetSlot.IsBlueprint())
            {
                var comp = targetSlot.GetComponent<ItemComponentItemStorage>();

                // Never compare a blueprint against itself as it won't make any sense and will never be equipped
                if (item == comp.NestedItems[0])
                {
                    continue;
                }
            }

            var targetSlots = targetSlot.GetDataProvider().OptionalSlotTypes;

            // Two items with no optional slot types are treated as comparable, since empty sets
            // would never overlap.
            if (compareSlots.Count == 0 && targetSlots.Count == 0)
            {
                compareItem = targetSlot;
            }

            if (targetSlots.Overlaps(compareSlots))
            {
                compareItem = targetSlot;
            }
        }

        return compareItem;
    }

    /// <summary>
    /// Converts a slot index to a grid coordinate after removing UISlotOffset, with ColumnCount
    /// cells per row; e.g. with offset 0 and 4 columns, index 6 gives (2,1).
    /// </summary>
    public static Coord GetCoordFromIndex(this Inventory inventory, int slotIndex)
    {
        if (inventory == null)
        {
            Debug.LogError($"Requested inventory coord from a null inventory (index was {slotIndex})! Returning [0,0] but this shouldn't be happening.");
            return new Coord();
        }

        slotIndex -= inventory.UISlotOffset;

        var perRow = inventory.ColumnCount;
        var x = Mathf.Abs(slotIndex%perRow);
        var y = slotIndex/perRow;

        // Indices below UISlotOffset map to negative rows. C# division truncates toward zero, so
        // the column is mirrored and the row lowered by one; with 4 columns, relative index -1
        // gives (2,-1).
        if (slotIndex < 0)
        {
            x = perRow - x - 1;
            y--;
        }

        return new Coord(x, y);
    }

    /// <summary>
    /// Inverse of GetCoordFromIndex. For negative results, the extra 1 undoes the mirrored column:
    /// (2,-1) with 4 columns gives -4+2 = -2, plus 1 is -1, before the offset is added back.
    /// </summary>
    public static int GetIndexFromCoord(this Inventory inventory, Coord coord)
    {
        var ret = inventory.ColumnCount * coord.Y + coord.X;

        if (ret < 0)
        {
            return ret + inventory.UISlotOffset + 1;
        }

        return ret + inventory.UISlotOffset;
    }

    /// <summary>
    /// Returns the index of the cell where the item covering this slot is anchored; a non-spatial
    /// slot is its own root.
    /// </summary>
    public static int GetRootSlotIndex(this Inventory inventory, int inSlotIndex)
    {
        if (!inventory.StorageConfig.GetSlot(inSlotIndex).Spatial)
        {
            return inSlotIndex;
        }

        var coord = inventory.GetCoordFromIndex(inSlotIndex);
        return inventory.GetRootSlotIndex(coord);
    }

    public static int GetRootSlotIndex(this Inventory inventory, Coord slotCoord)
    {
        // GetSlotOffset gives how far this cell lies from the item's anchor, so subtracting it
        // lands on the anchor; e.g. cell (2,1) with offset (1,1) resolves to root (1,0).
        var root = slotCoord - inventory.GetSlotOffset(slotCoord);
        return inventory.GetIndexFromCoord(root);
    }

    public static Coord GetRootSlotCoord(this Inventory inventory, int inSlotIndex)
    {
        return inventory.GetRootSlotCoord(inventory.GetCoordFromIndex(inSlotIndex));
    }

    /// <summary>
    /// Same anchor lookup as the index overloads, but the result stays a coordinate.
    /// </summary>
    public static Coord GetRootSlotCoord(this Inventory inventory, Coord inSlotIndex)
    {
        var slotOffset = inventory.GetSlotOffset(inSlotIndex);
        var root = inSlotIndex - slotOffset;
        return root;
    }

    /// <summary>
    /// Rectangle covered by whatever occupies the slot, anchored at its root cell; an empty or
    /// non-spatial slot yields a 1x1 rect at that location.
    /// </summary>
    public static CoordRect GetSlotRect(this Inventory inventory, int slotIndex)
    {
        var rootSlot = inventory.GetRootSlotIndex(slotIndex);

        var location = inventory.GetCoordFromIndex(rootSlot);

        var item = inventory.GetSlot(rootSlot);

        // The spatial test uses the config of the requested slot, not of the root slot.
        var conf = inventory.GetSlotConf(slotIndex);

        if (item == null || !conf.Spatial)
        {
            return new CoordRect(location, Coord.One);
        }

        return new CoordRect(location, item.GetIconSize());
    }

    /// <summary>
    /// Stops at the first occupied slot; true only when every slot from 0 to Capacity-1 is null.
    /// </summary>
    public static bool IsEmpty(this Inventory inventory)
    {
        for (var i = 0; i < inventory.Capacity; i++)
        {
            if (inventory.GetSlot(i) != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For a non-spatial start slot only that one slot's occupancy matters and size is ignored;
    /// spatial slots are tested as a rect anchored at the slot's coordinate.
    /// </summary>
    public static bool HasSpace(this Inventory inventory, int startSlot, Coord size, ItemObject itemForSpace = null, bool collision = true)
    {
        if (!inventory.StorageConfig.GetSlot(startSlot).Spatial)
        {
            return inventory.GetSlot(startSlot) == null;
        }

        var start = inventory.GetCoordFromIndex(startSlot);

        return inventory.HasSpace(new CoordRect(start, size), itemForSpace, collision);
    }

    /// <summary>
    /// Every cell must lie within the columns, on a non-negative row and at an index from
    /// UISlotOffset to Capacity-1. An occupied cell fails only when collision is on and its
    /// occupant is not itemForSpace. E.g. with 4 columns, a 2x1 rect at (3,0) fails because its
    /// second cell is in column 4.
    /// </summary>
    public static bool HasSpace(this Inventory inventory, CoordRect rect, ItemObject itemForSpace = null, bool collision = true)
    {
        var slotConf = inventory.GetSlotConf(rect.Position);

        // A non-spatial slot at the rect's position accepts any rect without checking cells or
        // occupancy.
        if (!slotConf.Spatial)
        {
            return true;
        }

        var start = rect.Position;

        for (var x = 0; x < rect.Size.X; x++)
        {
            for (var y = 0; y < rect.Size.Y; y++)
            {
                var tempCoord = new Coord(start.X + x, start.Y + y);

                if (tempCoord.X < 0 || tempCoord.X >= inventory.ColumnCount)
                {
                    return false;
                }
                if (tempCoord.Y < 0)
                {
                    return false;
                }

                var tempIndex = inventory.GetIndexFromCoord(tempCoord);
                var item = inventory.GetSlot(tempIndex);

                // Return false if...
                if (tempIndex < inventory.UISlotOffset || tempIndex >= inventory.Capacity                   // The requested slot is out of bounds of the entire inventory OR
                    || (collision && item != null && item != itemForSpace))                                 // The requested slot has an item in it AND we're performing collision checks AND the requested slot isn't the same item we're querying for
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Searches outward from nearSlot, alternating above and below: nearSlot 5 tries 6, 4, 7, 3 and
    /// so on, and nearSlot itself is never tried. A slot qualifies only if it is unrestricted,
    /// accepts puts, is empty and has room for requiredSize. Returns -1 when none qualifies.
    /// </summary>
    public static int FindFreeSlot(this Inventory inventory, int nearSlot, Coord requiredSize)
    {
        for (var i = 1; nearSlot + i < inventory.Capacity || nearSlot - i >= 0; i++)
        {
            var above = nearSlot + i;

            if (above < inventory.Capacity
                && inventory.GetSlotConf(above).SlotRestrictions.Count == 0
                && inventory.CanPut(above)
                && inventory.GetSlot(above) == null
                && inventory.HasSpace(above, requiredSize))
            {
                return above;
            }

            var below = nearSlot - i;

            if (below >= 0
                && inventory.GetSlotConf(below).SlotRestrictions.Count == 0
                && inventory.CanPut(below)
                && inventory.GetSlot(below) == null
                && inventory.HasSpace(below, requiredSize))
            {
                return below;
            }
        }

        return -1;
    }

    /// <summary>
    /// Counts non-null slot entries, not stack sizes, so an item that GetSlot returns for several
    /// slots is counted once per such slot.
    /// </summary>
    public static int GetTotalItemCount(this Inventory inventory)
    {
        var total = 0;

        for (var i = 0; i < inventory.Capacity; i++)
        {
            if (inventory.GetSlot(i) != null)
            {
                total++;
            }
        }

        return total;
    }

    /// <summary>
    /// Reference comparison; returns the lowest matching slot, or -1.
    /// </summary>
    public static int IndexOf(this Inventory storage, ItemObject item)
    {
        for (var i = 0; i < storage.Capacity; i++)
        {
            if (storage.GetSlot(i) == item)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans every slot and keeps the highest matching index, or -1.
    /// </summary>
    public static int LastIndexOf(this Inventory storage, ItemObject item)
    {
        var ret = -1;
        for (var i = 0; i < storage.Capacity; i++)
        {
            if (storage.GetSlot(i) == item)
            {
                ret = i;
            }
        }
        return ret;
    }

    public static bool HasItem(this Inventory storage, ItemObject item)
    {
        return storage.IndexOf(item) >= 0;
    }

    /// <summary>
    /// Subtracts each matching stack from stackSize and succeeds once the remainder reaches zero;
    /// e.g. needing 10 with stacks of 4 and 7 succeeds at the second stack. With no matching item
    /// it returns false even when stackSize is zero.
    /// </summary>
    public static bool HasItem(this Inventory storage, ItemGeneratorAsset generator, int stackSize)
    {
        var total = stackSize;
        for (var i = 0; i < storage.Capacity; i++)
        {
            var item = storage.GetSlot(i);
            if (item != null && item.Generator == generator)
            {
                total -= item.StackSize;
                if (total <= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sums the stack sizes of every slot whose item comes from the generator.
    /// </summary>
    public static int CountItem(this Inventory storage, ItemGeneratorAsset generator)
    {
        var total = 0;
        for (var i = 0; i < storage.Capacity; i++)
        {
            var item = storage.GetSlot(i);
            if (item != null && item.Generator == generator)
            {
                total += item.StackSize;
            }
        }
        return total;
    }

    /// <summary>
    /// An unknown key logs a warning naming the inventory and returns null.
    /// </summary>
    public static ItemObject GetSlot(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.GetSlotIndexFromKey(slotKey);
        if (slot < 0)
        {
            Debug.LogWarning("No slot key found on inventory: " + slotKey + " for object: " + storage.name);
            return null;
        }
        return storage.GetSlot(slot);
    }

    public static StorageSlotConfig GetSlotConf(this Inventory storage, int slotNumber)
    {
        return storage.StorageConfig.GetSlot(slotNumber);
    }

    public static StorageSlotConfig GetSlotConf(this Inventory storage, KeyObject slotKey)
    {
        return storage.StorageConfig.GetSlot(slotKey);
    }

    public static StorageSlotConfig GetSlotConf(this Inventory storage, Coord pos)
    {
        return storage.StorageConfig.GetSlot(storage.GetIndexFromCoord(pos));
    }

    /// <summary>
    /// Returns -1 when the storage config has no slot for the key.
    /// </summary>
    public static int GetSlotIndexFromKey(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.StorageConfig.GetSlot(slotKey);
        if (slot == null)
        {
            return -1;
        }
        return slot.SlotNumber;
    }

    /// <summary>
    /// An unknown key reports not read-only. The int overload reports read-only for any slot of a
    /// disabled inventory, or for a slot that allows neither put nor take.
    /// </summary>
    public static bool IsReadOnly(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.GetSlotIndexFromKey(slotKey);
        return slot >= 0 && IsReadOnly(storage, slot);
    }

    public static bool IsReadOnly(this Inventory storage, int slotNumber)
    {
        if (!storage.Enabled)
        {
            return true;
        }
        var conf = storage.GetSlotConf(slotNumber);
        return !conf.CanPut && !conf.CanTake;
    }

    /// <summary>
    /// An unknown key or a disabled inventory gives false.
    /// </summary>
    public static bool CanPut(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.GetSlotIndexFromKey(slotKey);
        return slot >= 0 && storage.CanPut(slot);
    }

    public static bool CanPut(this Inventory storage, int slotNumber)
    {
        if (!storage.Enabled)
        {
            return false;
        }
        return storage.GetSlotConf(slotNumber).CanPut;
    }

    public static bool CanTake(this Inventory storage, int slotNumber)
    {
        if (!storage.Enabled)
        {
            return false;
        }
        return storage.GetSlotConf(slotNumber).CanTake;
    }

    /// <summary>
    /// The coordinate is turned into an index by GetIndexFromCoord, so UISlotOffset applies.
    /// </summary>
    public static bool CanPut(this Inventory storage, Coord slotCoord)
    {
        if (!storage.Enabled)
        {
            return false;
        }

        var conf = storage.GetSlotConf(slotCoord);

        return conf.CanPut;
    }

    public static bool CanTake(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.GetSlotIndexFromKey(slotKey);
        return slot >= 0 && storage.CanTake(slot);
    }

    public static bool WillDrop(this Inventory storage, int slotNumber)
    {
        var conf = storage.GetSlotConf(slotNumber);
        return conf.DropSlot;
    }

    /// <summary>
    /// When the slot's StackRestriction is zero, the method returns false and outputs 255;
    /// otherwise it outputs the configured limit and returns true.
    /// </summary>
    public static bool GetStackRestrction(this Inventory storage, int slotNumber, out int stackRestriction)
    {
        var conf = storage.GetSlotConf(slotNumber);
        stackRestriction = 255;
        if (conf.StackRestriction == 0)
        {
            return false;
        }
        stackRestriction = conf.StackRestriction;
        return true;
    }

    /// <summary>
    /// A slot's type is the first entry of its restrictions, or None when there are none.
    /// </summary>
    public static ESlotType GetSlotType(this Inventory storage, int slotNumber)
    {
        var restrictions = storage.GetSlotConf(slotNumber).SlotRestrictions;
        if (ArrayExtensions.IsNullOrEmpty(restrictions))
        {
            return ESlotType.None;
        }
        return restrictions[0];
    }

    public static ESlotType GetSlotType(this Inventory storage, KeyObject slotKey)
    {
        var slot = storage.GetSlotIndexFromKey(slotKey);
        return slot < 0 ? ESlotType.None : storage.GetSlotType(slot);
    }

    /// <summary>
    /// Searching for None finds the first unrestricted slot; returns -1 when no slot matches.
    /// </summary>
    public static int GetFirstSlotOfType(this Inventory storage, ESlotType type)
    {
        for (var i = 0; i < storage.Capacity; i++)
        {
            if (storage.GetSlotType(i) == type)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Succeeds only when the source slot allows take and holds an item, and the target slot holds
    /// a different item whose ItemComponentItemStorage accepts the source. The target slot's CanPut
    /// is not consulted.
    /// </summary>
    public static bool CanInsertItem(this Inventory targetInventory, Inventory sourceInventory, int targetSlot, int sourceSlot)
    {
        // does the source inventory allow us to take the item?
        if (!sourceInventory.CanTake(sourceSlot))
        {
            return false;
        }

        var sourceItem = sourceInventory.GetSlot(sourceSlot);
        if (sourceItem == null)
        {
            return false;
        }

        var targetItem = targetInventory.GetSlot(targetSlot);
        if (targetItem == null || targetItem == sourceItem)
        {
            return false;
        }

        // can we insert the source item INTO the target item?
        // this applies to container type items which have others items nested within them by default
        var target = targetItem.GetUniqueComponent<ItemComponentItemStorage>();
        if (target == null)
        {
            return false;
        }

        return target.CanAcceptItem(sourceItem);
    }

    /// <summary>
    /// Returns the icon of the first drag action found and sets comp to the component that offers
    /// it. Components on the dragged item are asked before those on the item under it. Returns
    /// null, with comp null, when a precondition fails or no component applies.
    /// </summary>
    public static Sprite CanApplyGenericAction(this Inventory targetInventory, Inventory sourceInventory, int targetSlot, int sourceSlot, out IItemDragActionable comp)
    {
        comp = null;

        if (!sourceInventory.CanTake(sourceSlot))
        {
            return null;
        }

        var sourceItem = sourceInventory.GetSlot(sourceSlot);
        if (sourceItem == null)
        {
            return null;
        }

        var targetItem = targetInventory.GetSlot(targetSlot);
        if (targetItem == null || targetItem == sourceItem)
        {
            return null;
        }

        if (!targetInventory.CanPut(targetSlot))
        {
            return null;
        }

        var sources = new List<IItemDragActionableSource>();
        var targetSources = sourceItem.GetComponentsByInterface(sources);

        for (var i = 0; i < targetSources.Count; i++)
        {
            var source = targetSources[i];

            Sprite icon;

            if (source.CanApplyToItem(targetItem, sourceItem, out icon))
            {
                comp = source;
                return icon;
            }
        }

        var targets = new List<IItemDragActionableTarget>();
        var targetTargets = targetItem.GetComponentsByInterface(targets);

        for (var i = 0; i < targetTargets.Count; i++)
        {
            var target = targetTargets[i];

            Sprite icon;

            if (target.CanAcceptItem(sourceItem, targetItem, out icon))
            {
                comp = target;
                return icon;
            }
        }

        return null;
    }

    /// <summary>
    /// Requires a takeable, non-empty source slot and a different item in the target slot, then
    /// defers to StacksWith.
    /// </summary>
    public static bool CanStackItem(this Inventory targetInventory, Inventory sourceInventory, int targetSlot, int sourceSlot)
    {
        // does the source inventory allow us to take the item?
        if (!sourceInventory.CanTake(sourceSlot))
        {
            return false;
        }

        var sourceItem = sourceInventory.GetSlot(sourceSlot);
        if (sourceItem == null)
        {
            return false;
        }

        var targetItem = targetInventory.GetSlot(targetSlot);
        if (targetItem == null || targetItem == sourceItem)
        {
            return false;
        }

        // can we stack the two items?
        return targetItem.StacksWith(sourceItem);
    }

    public static ItemObject GetSlot(this Inventory inventory, Coord coord)
    {
        return inventory.GetSlot(inventory.GetIndexFromCoord(coord));
    }

    public static Coord GetSlotOffset(this Inventory inventory, Coord coord)
    {
        return inventory.GetSlotOffset(inventory.GetIndexFromCoord(coord));
    }

    /// <summary>
    /// Both footprints must fit within bounds, ignoring occupants. Each target cell not already
    /// covered by the dragged item must then accept it, and any occupant must be able to swap back
    /// into the matching source cells. Returns ValidSwap if at least one occupant would be swapped
    /// and Valid for an empty destination.
    /// </summary>
    public static EMoveTestResult CanMoveItem(this Inventory targetInventory, Inventory sourceInventory, int targetSlot, int sourceSlot)
    {
        // does the source inventory allow us to take the item?
        if (!sourceInventory.CanTake(sourceSlot))
        {
            return EMoveTestResult.Invalid;
        }

        var sourceItem = sourceInventory.GetSlot(sourceSlot);
        if (sourceItem == null)
        {
            return EMoveTestResult.Invalid;
        }

        // does the target inventory allow us to put the item & does it correspond with the restrictions of the slot?
        // also see if this item can fit in the target slot (and check restrictions on target and source slots for such an item)
        var targetSlotConf = targetInventory.GetSlotConf(targetSlot);
        var sourceSlotConf = sourceInventory.GetSlotConf(sourceSlot);

        // Offset of the grabbed cell from the dragged item's anchor. Subtracting it on spatial
        // sides places the rect where the anchor would land; e.g. a 2x1 item grabbed by its right
        // cell, offset (1,0), dropped on (3,2) is placed from (2,2).
        var sourceOffset = sourceInventory.GetSlotOffset(sourceSlot);

        var actualTarget = targetInventory.GetCoordFromIndex(targetSlot) - (targetSlotConf.Spatial ? sourceOffset : Coord.Zero);
        var actualSource = sourceInventory.GetCoordFromIndex(sourceSlot) - (sourceSlotConf.Spatial ? sourceOffset : Coord.Zero);

        var requiredRectTarget = new CoordRect(actualTarget, targetSlotConf.Spatial ? sourceItem.GetIconSize() : Coord.One);
        var requiredRectSource = new CoordRect(actualSource, sourceSlotConf.Spatial ? sourceItem.GetIconSize() : Coord.One);

        // With collision off, only bounds are checked here; occupants are handled cell by cell
        // below.
        if (!targetInventory.HasSpace(requiredRectTarget, null, false))
        {
            return EMoveTestResult.InvalidNoSpace;
        }

        if (!sourceInventory.HasSpace(requiredRectSource, null, false))
        {
            return EMoveTestResult.InvalidNoSpace;
        }

        var swapCount = 0;                  // if we have multiple items in the target occupying the space, this must equal 1

        for (var wx = 0; wx < requiredRectTarget.Size.X; wx++)
        {
            for (var wy = 0; wy < requiredRectTarget.Size.Y; wy++)
            {
                var coord = actualTarget + new Coord(wx, wy);

                var tgtConf = targetInventory.GetSlotConf(coord);
                var tgtItem = targetInventory.GetSlot(coord);

                // Cells already covered by the dragged item are vacated by the move, so they need
                // no checks.
                if (tgtItem == sourceItem)
                {
                    continue;
                }

                // does the target inventory allow us to put the item & does it correspond with the restrictions of the slot?
                if (!targetInventory.CanPut(coord) 
                    || !tgtConf.CheckCompatability(sourceItem) 
                    || !sourceSlotConf.CheckCompatability(tgtItem))
                {
                    return EMoveTestResult.Invalid;
                }

                if (tgtItem != null)
                {
                    if (!targetSlotConf.CanTake)
                    {
                        return EMoveTestResult.Invalid;
                    }

                    if (!sourceSlotConf.CanPut)
                    {
                        return EMoveTestResult.Invalid;
                    }

                    // The occupant's full footprint, anchored at its own root.
                    var needTargetSpace = new CoordRect(coord - targetInventory.GetSlotOffset(coord), targetSlotConf.Spatial ? tgtItem.GetIconSize() : Coord.One);

                    // Where the occupant would land in the source inventory: the cell mirroring
                    // this one within the dragged item's original footprint, or the source slot
                    // itself when that side is not spatial.
                    var tgtTarget = actualSource + (sourceSlotConf.Spatial ? new Coord(wx, wy) : Coord.Zero);
                    var needSourceSpace = new CoordRect(tgtTarget - sourceInventory.GetSlotOffset(tgtTarget), sourceSlotConf.Spatial ? tgtItem.GetIconSize() : Coord.One);

                    if (!targetInventory.HasSpace(needTargetSpace, null, false))
                    {
                        return EMoveTestResult.InvalidNoSpace;
                    }

                    if (!sourceInventory.HasSpace(needSourceSpace, null, false))
                    {
                        return EMoveTestResult.InvalidNoSpace;
                    }

                    // Occupants must lie wholly inside both the destination rect and the original
                    // rect, so the two items trade places without overlapping anything else.
                    if (!requiredRectTarget.Contains(needTargetSpace))
                    {
                        return EMoveTestResult.InvalidNoSpace;
                    }

                    if (!requiredRectSource.Contains(needSourceSpace))
                    {
                        return EMoveTestResult.InvalidNoSpace;
                    }

                    // Only the occupant's anchor cell increments the count, so a multi-cell
                    // occupant counts once.
                    if (targetInventory.GetSlotOffset(coord) == Coord.Zero)
                    {
                        swapCount++;
                    }
                }

                // A non-spatial source slot can take back only one swapped item.
                if (!sourceSlotConf.Spatial && swapCount > 1)
                {
                    return EMoveTestResult.InvalidNoSpace;
                }
            }
        }

        if (swapCount > 0)
        {
            return EMoveTestResult.ValidSwap;
        }

        return EMoveTestResult.Valid;
    }
}
