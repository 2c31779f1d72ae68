/*
 * Lays out a grid of ItemSlots for a range of an Inventory's slots. SetStorage subscribes to the
 * inventory's Invalidated event, and the handler rebuilds the slots only when the capacity
 * changes. Rebuild clamps the assigned range to the capacity, reuses or creates pooled slots for
 * each index in order, and hides the rest. Clear drops the subscription, and GetSlot maps a grid
 * coordinate back to a shown slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods = false)]
public class UIStorage : HurtMonoBehavior, IMachineUIComponent<IMachine>, ISpatialItemSlotContainer
{
    public delegate bool SlotFilterDelegate(ItemObject item);

    public static SlotFilterDelegate SlotFilter;
    
    public ItemSlotBuilder SlotBuilderOverride;
    public int MinSlot;
    [Tooltip("Exclusive")]
    public int MaxSlot = int.MaxValue;

    protected ScrollRect ScrollRect;
    protected ISimpleWindow Window;
    protected GridLayoutGroup SlotLayout;
    protected Scrollbar Scrollbar;
    protected Inventory TargetStorage;
    protected int CurrentCapacity;
    protected List<ItemSlot> ItemSlots = new List<ItemSlot>();
    protected bool Initialized;

    protected int MinSlotAssigned;
    protected int MaxSlotAssigned;

    protected virtual void Initialize()
    {
        Initialized = true;

        ScrollRect = GetComponentInChildren<ScrollRect>();
        Window = transform.GetComponentByInterfaceInAncestors<ISimpleWindow>();
        SlotLayout = GetComponentInChildren<GridLayoutGroup>();
        Scrollbar = GetComponentInChildren<Scrollbar>();
        ItemSlots = new List<ItemSlot>(GetComponentsInChildren<ItemSlot>());
    }

    public void SetStorage(Inventory storage, int minslot = 0, int maxslot = int.MaxValue)
    {
        // Re-binding to the same inventory and range does nothing, so the handler isn't subscribed
        // twice.
        if (storage == TargetStorage && minslot == MinSlotAssigned && maxslot == MaxSlotAssigned )
            return;

        if (TargetStorage != null)
            Clear();

        // Passing null only unbinds the current inventory.
        if (storage == null)
            return;

        TargetStorage = storage;
        TargetStorage.Invalidated += StorageOnInvalidated;

        // -1 differs from any non-negative capacity, so the next invalidation of this inventory
        // triggers a rebuild.
        CurrentCapacity = -1;

        MinSlotAssigned = minslot;
        MaxSlotAssigned = maxslot;

        TargetStorage.Invalidate(false);
    }

    void StorageOnInvalidated(Inventory storable)
    {
        // Events from any inventory other than the bound one are logged and ignored.
        if (TargetStorage != storable)
        {
            Debug.LogError("Invalidating with unexpected storage!");
            return;
        }

        // Only a capacity change rebuilds; with an unchanged capacity nothing happens here.
        if (TargetStorage.Capacity != CurrentCapacity)
        {
            Rebuild();
        }
    }

    public void TakeAll()
    {
        // Only a client moves items, giving every item in the bound inventory to the focused
        // player's inventory.
        if (!uLink.Network.isClient)
            return;

        GameObject localPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
        if (localPlayer == null)
        {
            Debug.LogError("Couldn't find FocusedPlayer!");
            return;
        }

        Inventory inv = localPlayer.GetComponent<Inventory>();
        TargetStorage.GiveAllTo(inv, false);
    }

    protected virtual void Rebuild()
    {
        if (!Initialized)
            Initialize();

        if (SlotLayout)
        {
            SlotLayout.spacing = Vector2.zero;
            SlotLayout.constraintCount = TargetStorage.ColumnCount;
            SlotLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        }

        CurrentCapacity = TargetStorage.Capacity;

        // For example, capacity 20 with an assigned range of 5 to int.MaxValue gives MinSlot 5 and
        // MaxSlot 20. That makes 15 slots show indices 5 to 19, and any further slot objects are
        // hidden.
        MinSlot = Math.Min(MinSlotAssigned, CurrentCapacity );
        MaxSlot = Math.Min( MaxSlotAssigned, CurrentCapacity );

        int newSlotIndex = 0;
        for (int slot = MinSlot; slot < MaxSlot; slot++)
        {
            // Slot objects are reused by position and only created once the existing ones run out.
            // A failed creation stops the rebuild there, skipping the hiding and refreshing below.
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

            InitialiseItemSlot(ItemSlots[newSlotIndex], slot );

            newSlotIndex++;
        }

        // Hide excess slot objects
        for (int i = newSlotIndex; i < ItemSlots.Count; i++)
        {
            ItemSlots[i].gameObject.SetActive(false);
        }

        // Hidden slots are refreshed as well as the shown ones.
        for (int i = 0; i < ItemSlots.Count; i++)
        {
            ItemSlots[i].Refresh(true);
        }

        if( Scrollbar )
            Scrollbar.value = 1f;
    }

    protected ItemSlot GetNewItemSlot()
    {
        HurtUIBuilder builder = Window.GetUIBuilder();
	    
        if (builder == null)
            return null;

        GameObject itemSlotPrefab = builder.ItemSlot.Prefab;
        ItemSlot newSlot = Singleton<GameObjectPool>.Instance.GetPooledObject(itemSlotPrefab).GetOrAddComponent<ItemSlot>();
        newSlot.SlotBuilderOverride = SlotBuilderOverride;
        newSlot.transform.SetParent(SlotLayout.transform);

        if (ScrollRect)
        {
            // Forwarders are only added when a ScrollRect exists, and only to objects that pass
            // AddScrollRectTest.
            newSlot.gameObject.AddComponentRecursive<ScrollRectEventForwarder>(AddScrollRectTest);
        }

        return newSlot;
    }

    protected void InitialiseItemSlot(ItemSlot itemSlotObject, int slotNumber)
    {
        itemSlotObject.gameObject.SetActive(true);
        itemSlotObject.SetStorage(TargetStorage);
        itemSlotObject.SetSlotNumber(slotNumber);
    }

    bool AddScrollRectTest(GameObject gameObject)
    {
        // An object qualifies only if it has no forwarder yet and has a Graphic that is a raycast
        // target. This way no object gets two forwarders, and objects that can't be hit get none.
        ScrollRectEventForwarder forwarder = gameObject.GetComponent<ScrollRectEventForwarder>();
        if (forwarder)
            return false;
        Graphic graphic = gameObject.GetComponent<Graphic>();
        if (!graphic)
            return false;

        return graphic.raycastTarget;
    }

    protected void ReleaseItemSlot(ItemSlot slot)
    {
        if (ScrollRect)
        {
            // Forwarders are removed before the object goes back to the pool, so a later reuse
            // starts without them. The slot also leaves ItemSlots, so callers walking the list
            // must go backwards.
            slot.gameObject.RemoveComponentRecursive<ScrollRectEventForwarder>();
        }

        Singleton<GameObjectPool>.Instance.ReturnObject(slot.gameObject);
        ItemSlots.Remove(slot);
    }

    private int _configuredMinSlot = -1;
    private int _configuredMaxSlot;

    public void SetTarget(IMachine target)
    {
        // Rebuild overwrites MinSlot and MaxSlot with values clamped to the capacity, so the
        // configured range is kept from the first call.
        if (_configuredMinSlot < 0)
        {
            _configuredMinSlot = MinSlot;
            _configuredMaxSlot = MaxSlot;
        }
        SetStorage(target.Storage, _configuredMinSlot, _configuredMaxSlot);
    }

    public void Clear()
    {
        if (TargetStorage != null)
        {
            TargetStorage.Invalidated -= StorageOnInvalidated;
            TargetStorage = null;
        }
    }
    
    public void Invalidated()
    {
    }

    [SDKIgnoreMethod]
    public BaseSlot GetSlot(Coord slot)
    {
        if (TargetStorage == null)
            return null;
        
        for (int i = 0;i < ItemSlots.Count; i++)
        {
            var itemSlot = ItemSlots[i];
            if(itemSlot == null || !itemSlot.isActiveAndEnabled)
                continue;

            var c = TargetStorage.GetCoordFromIndex( itemSlot.GetSlotNumber() );

            if( c == slot )
                return itemSlot;
        }

        return null;
    }
}
