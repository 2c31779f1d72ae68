/*
 * Read-only slot that shows either a live ItemObject set through SetItem or a bare generator with
 * a fixed count. When both are set, the item's values come first in GetStackSize and GetGenerator.
 * SetGenerator clears the item, so that path never keeps both. With DisableWhenEmpty the game
 * object is deactivated whenever neither source is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplaySlot : BaseSlot
{
    public bool DisableWhenEmpty;
    [System.NonSerialized]
    public ESlotType SlotType;

    private ItemGeneratorAsset _generator;
    private int _stackSize = 0;

    protected override void Awake()
    {
        base.Awake();

        HurtUIBuilder builder = GetUIBuilder();

        var img = GetComponent<UnityEngine.UI.Image>();
        if (img && builder)
        {
            img.color = builder.DisplaySlotColor;
        }

        // Runs for both the frame-delayed Invalidated from LateUpdate and the direct calls in
        // Clear and SetGenerator.
        Invalidated += OnInvalidated;
    }

    private void OnInvalidated()
    {
        if (DisableWhenEmpty)
        {
            gameObject.SetActive(Item != null || _generator != null);
        }
    }

    public void Clear()
    {
        SetItem(null);
        _generator = null;

        if (Invalidated != null)
        {
            Invalidated();
        }
    }

    public void SetGenerator(ItemGeneratorAsset generator, int stackSize)
    {
        // The same generator with the same count is a no-op and raises nothing.
        if (_generator == generator && stackSize == _stackSize)
        {
            return;
        }

        SetItem(null);
        _generator = generator;
        _stackSize = stackSize;

        if(Invalidated != null)
        {
            Invalidated();
        }
    }

    public override int GetStackSize()
    {
        // The item's current stack size takes precedence over the count stored by SetGenerator.
        if(Item != null)
        {
            return Item.StackSize;
        }

        return _stackSize;
    }

    public override ItemGeneratorAsset GetGenerator()
    {
        if (Item != null)
        {
            return Item.Generator;
        }

        return _generator;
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
        return false;
    }

    public override int GetMaxStackSize()
    {
        return int.MaxValue;
    }

    public override bool IsEmpty()
    {
        return _generator == null && Item == null;
    }

    public override ESlotType GetSlotType()
    {
        return SlotType;
    }

    public override ItemSlotBuilder GetSlotBuilder()
    {
        if(SlotBuilderOverride != null)
        {
            return SlotBuilderOverride;
        }

        return GetUIBuilder().DisplaySlot;
    }
}
