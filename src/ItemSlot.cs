/*
 * A UI slot bound to one numbered slot of an Inventory. It listens to the storage's Invalidated
 * event to show the item in that slot, answers take, put and space queries through the storage,
 * and on a drop moves the item between inventories. In spatial storage an item covers several
 * cells, so the slot works out which part of the icon it shows, the screen area and ray-cast
 * points of the whole item, and which overlapped cells to refresh. Storage must be set before
 * IsSpatial, GetSlotOffset or GetMaxStackSize are called, since they read it without a null check.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemSlot : BaseSlot, IItemSlotDragReceiver
{
    public int SlotNumber = 0;
    public Inventory Storage = null;
    public bool ScaleIconToSize = false;
    /// <summary>
    /// Static and shared by all slots; each Awake sets it to the drag singleton.
    /// </summary>
    public static DragInventoryItem DragInventoryItem = null;
    /// <summary>
    /// The last capacity and enabled state seen, used so an invalidation can tell a layout change
    /// from a plain item change.
    /// </summary>
    int _lastCapacity;
    bool _lastEnabled;

    protected override void Awake()
    {
        base.Awake();

        gameObject.AddComponent<ItemSlotDragger>();
        gameObject.AddComponent<ItemSlotTipHelper>();
        DragInventoryItem = Singleton<DragInventoryItem>.Instance;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (Storage != null)
        {
            // Only a non-null item is pushed here, so an empty storage slot leaves the slot's
            // current item as it is.
            ItemObject item = Storage.GetSlot(SlotNumber);

            if (item != null)
            {
                this.SetItem(item);
            }
        }
    }

    public void SetStorage(Inventory storage)
    {
        // Binding the same storage twice returns early, so the event handler is never added twice.
        if (storage == Storage)
        {
            return;
        }

        if (Storage != null)
        {
            Storage.Invalidated -= InventoryInvalidated;
        }

        Storage = storage;
        if (Storage != null)
        {
            Storage.Invalidated += InventoryInvalidated;
            // Snapshotted before the invalidation call so its comparison finds no change;
            // Refresh() below does the redraw.
            _lastCapacity = Storage.Capacity;
            _lastEnabled = Storage.Enabled;
            InventoryInvalidated(Storage);
        }
        Refresh();
    }

    public override bool IsVisible()
    {
        // Hidden while its item is the one being dragged. Because this is a reference comparison,
        // an empty slot is also hidden while the drag source is null.
        return !object.ReferenceEquals(DragInventoryItem.Source, GetItem());
    }

    public int GetSlotNumber()
    {
        return SlotNumber;
    }

    public void SetSlotNumber(int slotNumber)
    {
        this.SlotNumber = slotNumber;

        if (Storage != null)
        {
            InventoryInvalidated(Storage);
        }
    }

    public override ESlotType GetSlotType()
    {
        if (Storage == null)
        {
            return ESlotType.None;
        }

        return Storage.GetSlotType(GetSlotNumber());
    }

    void InventoryInvalidated(Inventory storable)
    {
        // Ignores events from any storage other than the one bound, because the slot number only
        // has meaning in its own storage.
        if (Storage != storable)
        {
            Debug.LogError("Invalidated with unexpected storage?");
            return;
        }

        if (Storage == null)
        {
            Debug.LogError("Attempted to invalidate null storage!");
            return;
        }

        SetItem(Storage.GetSlot(GetSlotNumber()));

        // A full refresh with neighbours happens only when capacity or the enabled state changed
        // since the last event.
        if (_lastCapacity != Storage.Capacity || _lastEnabled != Storage.Enabled)
        {
            Refresh(true);
        }

        _lastCapacity = Storage.Capacity;
        _lastEnabled = Storage.Enabled;
    }

    public void OnDestroy()
    {
        if (Storage != null)
        {
            Storage.Invalidated -= InventoryInvalidated;
        }
    }

    public override int GetStackSize()
    {
        if (Item == null)
        {
            return 0;
        }

        return Item.StackSize;
    }

    public override ItemGeneratorAsset GetGenerator()
    {
        if (Item == null)
        {
            return null;
        }
        return Item.Generator;
    }

    public override ItemObject GetItem()
    {
        return Item;
    }

    public override bool CanTake()
    {
        if (Storage == null)
        {
            return false;
        }
        return Storage.CanTake(SlotNumber);
    }

    public override bool CanPut(IItemComponentObject item = null)
    {
        if (Storage == null)
        {
            return false;
        }

        if (!Storage.CanPut(SlotNumber))
        {
            return false;
        }

        // Slot compatibility is checked only when an item is given; without one, only the
        // storage's put rule applies.
        if (item != null && !Storage.GetSlotConf(SlotNumber).CheckCompatability(item))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Non-spatial slots always report space. For spatial ones, the item's rect starts at this
    /// slot's coordinate plus offset: a slot at (2,1) with offset (-1,0) and a 2x2 icon tests a 2x2
    /// rect at (1,1).
    /// </summary>
    public override bool HasSpace(IItemComponentObject item, Coord offset)
    {
        if (!IsSpatial())
        {
            return true;
        }

        Coord pos = Storage.GetCoordFromIndex(SlotNumber);
        Coord newPos = pos + offset;
        Coord iconSize = item.GetIconSize();
        CoordRect newRect = new CoordRect(newPos, iconSize);
        return Storage.HasSpace(newRect, null);
    }

    public override Sprite GetDefaultSprite()
    {
        if (Storage == null)
        {
            return null;
        }
        return GetUIBuilder().GetDefaultSlotBackground(Storage.GetSlotType(GetSlotNumber()));
    }

    /// <summary>
    /// When the storage reports no restriction, the size is treated as unlimited (int.MaxValue).
    /// </summary>
    public override int GetMaxStackSize()
    {
        int stackSize;

        if (Storage.GetStackRestrction(SlotNumber, out stackSize))
        {
            return stackSize;
        }

        return int.MaxValue;
    }

    public override bool IsEmpty()
    {
        return Item == null;
    }

    /// <summary>
    /// In spatial storage the target cell is this slot's coordinate plus the cell of the item that
    /// was grabbed (the producer's offset) plus dropOffset. Example: this slot at (3,2), producer
    /// offset (1,0) and dropOffset (0,0) give target (4,2).
    /// </summary>
    public void OnItemDragEnded(ItemSlot producer, Coord dropOffset)
    {
        Inventory container = producer.Storage;
        int producerSlot = producer.GetSlotNumber();
        int index = GetSlotNumber();

        if (IsSpatial())
        {
            Coord offset = producer.GetSlotOffset() + dropOffset;
            index = Storage.GetIndexFromCoord(Storage.GetCoordFromIndex(GetSlotNumber()) + offset);
        }

        Storage.MoveItem(container, index, producerSlot);
    }

    public void OnItemDragStart()
    {
        Refresh(true);
    }

    /// <summary>
    /// Marks the slot dirty, and for a spatial item also refreshes every other cell it covers with
    /// withNeighbours false, so the refresh does not spread further. Example: a 2x2 item seen from
    /// (5,3) with offset (1,0) has origin (4,3), so cells (4,3), (4,4) and (5,4) are refreshed.
    /// </summary>
    public override void Refresh(bool withNeighbours = true)
    {
        Dirty = true;

        if (Storage != null)
        {
            if (withNeighbours && Container != null && IsSpatial())
            {
                ItemObject item = GetItem();

                if (item != null)
                {
                    Coord iconSize = item.GetIconSize();
                    Coord offset = GetSlotOffset();
                    Coord pos = Storage.GetCoordFromIndex(GetSlotNumber()) - offset;
                    for (int x = pos.X; x < pos.X + iconSize.X; x++)
                    {
                        for (int y = pos.Y; y < pos.Y + iconSize.Y; y++)
                        {
                            if (x == pos.X + offset.X && y == pos.Y + offset.Y)
                            {
                                continue;
                            }

                            BaseSlot neighbourSlot = Container.GetSlot(new Coord(x, y));

                            if (neighbourSlot != null)
                            {
                                neighbourSlot.Refresh(false);
                            }
                        }
                    }
                }
            }
        }
    }

    public override bool IsFiltered()
    {
        if (UIStorage.SlotFilter == null)
        {
            return false;
        }
        return UIStorage.SlotFilter(GetItem());
    }

    public override Coord GetSlotOffset()
    {
        return Storage.GetSlotOffset(GetSlotNumber());
    }

    /// <summary>
    /// Shows only this cell's share of a multi-cell icon, flipping y so offset row 0 maps to the
    /// top. Example: a 3x2 icon at offset (1,0) gives x = 1/3, y = (2-0-1)/2 = 0.5, w = 1/3, h =
    /// 0.5.
    /// </summary>
    public override Rect GetUVRect()
    {
        if (Item == null)
        {
            return new Rect(0, 0, 1, 1);
        }

        int slotNumber = GetSlotNumber();

        if (!IsSpatial())
        {
            return new Rect(0, 0, 1, 1);
        }

        Coord size = Item.GetIconSize();
        Coord offset = Storage.GetSlotOffset(slotNumber);

        float x = ((float)offset.X / (float)size.X) % 1f;
        float y = ((float)(size.Y - offset.Y - 1) / (float)size.Y) % 1f;

        float w = 1f / size.X;
        float h = 1f / size.Y;

        return new Rect(x, y, w, h);
    }

    public override bool IsSpatial()
    {
        StorageSlotConfig conf = Storage.GetSlotConf(GetSlotNumber());
        return conf.Spatial;
    }

    /// <summary>
    /// Returns the slot's own rect when there is no item, or when the slot is not spatial and the
    /// sprite does not take its native aspect.
    /// </summary>
    public override Rect GetItemScreenRect(IItemComponentObject item, Coord offset)
    {
        Rect worldRect = RectTransform.GetWorldRect();

        if (item == null || (!IsSpatial() && !ItemSprite.TakeNativeAspect))
        {
            return worldRect;
        }

        Coord iconSize = item.GetIconSize();

        Vector2 originalSize = worldRect.size;

        // The vector from Reduce() is rescaled so x is at most 1 while keeping its y/x ratio, and
        // the height grows by that factor but never drops below the slot height.
        if (ItemSprite.TakeNativeAspect)
        {
            Vector2 adjSize = iconSize.Reduce();

            if (adjSize.x > 1)
            {
                adjSize.y = adjSize.y / adjSize.x;
                adjSize.x = 1;
            }

            worldRect.height *= adjSize.y;
            worldRect.height = Mathf.Max(worldRect.height, originalSize.y);
            worldRect.y += adjSize.y / 2f;
            return worldRect;
        }

        // Widens the rect by one cell for each other column, and shifts it left for columns before
        // the offset. Example: a 3-wide item at offset.X 1 spans three cells starting one cell to
        // the left.
        for (int x = 0; x < iconSize.X; x++)
        {
            if (x == offset.X)
            {
                continue;
            }

            if (x < offset.X)
            {
                worldRect.x -= originalSize.x;
            }

            worldRect.width += originalSize.x;
        }

        // Rows after the offset move y down one cell each, because rows count downward on screen.
        for (int y = 0; y < iconSize.Y; y++)
        {
            if (y == offset.Y)
            {
                continue;
            }

            if (y > offset.Y)
            {
                worldRect.y -= originalSize.y;
            }

            worldRect.height += originalSize.y;
        }

        return worldRect;
    }

    /// <summary>
    /// Adds one ray-cast point per cell of the item. The first is the centre of the item's cell
    /// (0,0), found from this slot's centre minus its offset, and the rest are spaced one cell
    /// apart. An empty slot adds only its own centre.
    /// </summary>
    public override void PopulateCastPoints(List<Vector2> castPointCache, Rect totalItemRect)
    {
        Rect worldRect = RectTransform.GetWorldRect();

        if (Item == null)
        {
            castPointCache.Add(worldRect.center);
            return;
        }

        Coord iconSize = Item.GetIconSize();

        if (ItemSprite.TakeNativeAspect)
        {
            worldRect.size /= iconSize.X;
        }

        int yMod = -1;
        float offset = 0;

        // A multi-cell item drawn inside a single non-spatial slot uses cells equal to the slot
        // size divided by the icon size, with centres shifted by one cell height.
        if (!IsSpatial() && !ItemSprite.TakeNativeAspect && iconSize > Coord.One)
        {
            worldRect.size = new Vector2(worldRect.size.x / iconSize.X, worldRect.size.y / iconSize.Y);
            offset = -worldRect.size.y;
        }

        Coord offsetIndex = GetSlotOffset();

        Vector2 slotSize = worldRect.size;
        // Example: a 2x1 item at offset (1,0) with 50-unit cells puts the first point 50 units
        // left of this slot's centre, and the second point back at this slot's centre.
        Vector2 center = worldRect.center - new Vector2(offsetIndex.X * slotSize.x, -offsetIndex.Y * slotSize.y + offset);

        castPointCache.Add(center);

        if (ItemSprite.TakeNativeAspect)
        {
            yMod = 1;
        }

        for (int x = 0; x < iconSize.X; x++)
        {
            for (int y = 0; y < iconSize.Y; y++)
            {
                if (x == 0 && y == 0)
                {
                    continue;
                }

                castPointCache.Add(center + new Vector2(x * slotSize.x, yMod * y * slotSize.y));
            }
        }
    }

    /// <summary>
    /// A slot builder override set on the slot wins over the UI builder's default.
    /// </summary>
    public override ItemSlotBuilder GetSlotBuilder()
    {
        if (SlotBuilderOverride != null)
        {
            return SlotBuilderOverride;
        }

        return GetUIBuilder().ItemSlot;
    }
}
