/*
 * Shows how many items of one generator an Inventory holds. SetData hooks the inventory's
 * Invalidated event and takes the first count, and each later inventory change triggers a recount.
 * Listeners are notified only when the number actually changes. Refresh is overridden to raise
 * Invalidated at once instead of waiting for the dirty flag. The slot never holds an ItemObject
 * and refuses both take and put.
 */
using UnityEngine;
using System;

// This slot exists to provide the outside world with a simple, stack count contaner that displays a stackable object.
// It is useful for ammo/food storage lists.
public class CollectionSlot : BaseSlot
{
    public System.Action OnCountChanged;

    private Inventory _storage;
    private ItemGeneratorAsset _generator;
    private int _stackSize = 0;
    private int _maxCount = int.MaxValue;

    public void SetData(Inventory storage, ItemGeneratorAsset generator, int maxCount = int.MaxValue)
    {
        // The slot unhooks the previous inventory first, so that inventory no longer calls in
        // after being replaced.
        if (_storage != null)
        {
            _storage.Invalidated -= StorageOnInvalidated;
        }

        _storage = storage;
        _generator = generator;

        _stackSize = 0;
        if (_storage != null)
        {
            _storage.Invalidated += StorageOnInvalidated;
            _stackSize = _storage.CountItem(_generator);
        }

        _maxCount = maxCount;

        Refresh();
    }

    private void StorageOnInvalidated(Inventory sender)
    {
        int newCount = _storage.CountItem(_generator);
        // An unchanged count causes neither a refresh nor OnCountChanged.
        if (_stackSize != newCount)
        {
            _stackSize = newCount;
            Refresh();

            if (OnCountChanged != null)
            {
                OnCountChanged();
            }
        }
    }

    public override int GetStackSize()
    {
        if (_storage == null || _generator == null)
        {
            return 0;
        }

        // The shown count is capped at _maxCount: 250 stored items with a cap of 99 show 99.
        return Mathf.Min(_stackSize, _maxCount);
    }

    public override ItemGeneratorAsset GetGenerator()
    {
        return _generator;
    }

    public override void Refresh(bool withNeighbours = true)
    {
        if (Invalidated != null)
        {
            Invalidated();
        }
    }

    public override ESlotType GetSlotType()
    {
        if (_generator == null)
        {
            return ESlotType.None;
        }

        return _generator.DataProvider.RequiredSlotType;
    }

    public override void OnDisable()
    {
        Clear();
    }

    public override ItemObject GetItem()
    {
        return null;
    }

    public override bool CanTake()
    {
        return false;
    }

    public override bool CanPut(IItemComponentObject item = null)
    {
        return false;
    }

    public override ItemSlotBuilder GetSlotBuilder()
    {
        if (SlotBuilderOverride != null)
        {
            return SlotBuilderOverride;
        }

        return GetUIBuilder().CollectionSlot;
    }

    public override int GetMaxStackSize()
    {
        // The cap is reported only while a generator is set. An empty slot reports int.MaxValue.
        if (!IsEmpty() && IsVisible())
        {
            return _maxCount;
        }
        else
        {
            return int.MaxValue;
        }
    }

    public override bool IsEmpty()
    {
        return _generator == null;
    }

    public void Clear()
    {
        // This unhooks the storage, zeroes the count and resets the cap to int.MaxValue.
        SetData(null, null);
        Refresh();
    }
}
