/*
 * Base for inventory UI slots. At Awake it caches its RectTransform, finds a UI builder and sets
 * up the tooltip component. It tracks the ItemObject it shows through GlobalItemManager, so
 * updates to that item or its destruction call Refresh. Refresh only marks the slot dirty, and
 * LateUpdate then raises Invalidated at most once per frame, so several refreshes in one frame
 * become one notification. Subclasses supply the stack, generator and put/take rules.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseSlot : HurtMonoBehavior, IItemUpdateSubscriber
{
    [System.NonSerialized]
    public ItemSlotBuilder SlotBuilderOverride;
    [System.NonSerialized]
    public bool DisableTooltips;
    /// <summary>
    /// Set by Refresh and cleared at the end of every LateUpdate.
    /// </summary>
    protected bool Dirty;
    [System.NonSerialized]
    public bool Enabled;
    [System.NonSerialized]
    public RectTransform RectTransform;

    private HurtUIBuilder _uiBuilder;
    private ISimpleWindow _window;
    private ISpatialItemSlotContainer __container;
    private ItemSprite __itemSprite;

    protected ISpatialItemSlotContainer Container
    {
        get
        {
            // A null result is not cached, so the ancestor search runs again on the next access
            // until a container is found.
            if (__container == null)
            {
                __container = transform.GetComponentByInterfaceInAncestors<ISpatialItemSlotContainer>();
            }

            return __container;
        }
    }

    public abstract int GetStackSize();
    public abstract ItemGeneratorAsset GetGenerator();
    public abstract ItemObject GetItem();
    public abstract bool CanTake();
    public abstract bool CanPut(IItemComponentObject itemComponentObject = null);
    public abstract ItemSlotBuilder GetSlotBuilder();
    public abstract int GetMaxStackSize();
    public abstract bool IsEmpty();
    /// <summary>
    /// Only SetItem assigns this, which keeps the GlobalItemManager subscription matched to the
    /// current item.
    /// </summary>
    protected ItemObject Item { get; private set; }
    public ItemSlotStackCount.StackCountProperties StackProperties { get; set; }

    public virtual bool IsFiltered()
    {
        return false;
    }

    public virtual ESlotType GetSlotType()
    {
        return ESlotType.None;
    }

    public System.Action Invalidated { get; set; }

    public ItemSprite ItemSprite
    {
        get
        {
            // If no ItemSprite child exists, the child search runs again on every access.
            if (__itemSprite == null)
            {
                __itemSprite = GetComponentInChildren<ItemSprite>();
            }

            return __itemSprite;
        }
    }

    public virtual Sprite GetDefaultSprite()
    {
        var uiBuilder = GetUIBuilder();
        // Null when Awake found no builder, so slots without one show no default background.
        if (uiBuilder == null)
        {
            return null;
        }

        return uiBuilder.GetDefaultSlotBackground(GetSlotType());
    }

    public virtual bool IsVisible()
    {
        return true;
    }

    public HurtUIBuilder GetUIBuilder()
    {
        return _uiBuilder;
    }

    public virtual void Refresh(bool withNeighbours = true)
    {
        Dirty = true;
    }

    public virtual void ItemUpdated(ItemObject item)
    {
        Refresh();
    }

    public virtual void ItemDestroyed(ItemObject item)
    {
        Refresh();
    }

    public virtual Rect GetItemScreenRect(IItemComponentObject itemComponentObject, Coord offset)
    {
        return RectTransform.GetWorldRect();
    }

    public virtual void PopulateCastPoints(List<Vector2> castPointCache, Rect totalItemRect)
    {
        // The base version ignores totalItemRect and uses this slot's own rect: the centre plus
        // four corners. A 100x50 rect centred at (200,100) gives (200,100), (250,125), (250,75),
        // (150,125) and (150,75).
        Rect rect = RectTransform.GetWorldRect();
        castPointCache.Add(rect.center);

        castPointCache.Add(rect.center + new Vector2(rect.size.x / 2, rect.size.y / 2));
        castPointCache.Add(rect.center + new Vector2(rect.size.x / 2, -rect.size.y / 2));
        castPointCache.Add(rect.center + new Vector2(-rect.size.x / 2, rect.size.y / 2));
        castPointCache.Add(rect.center + new Vector2(-rect.size.x / 2, -rect.size.y / 2));
    }

    protected virtual void Awake()
    {
        RectTransform = GetComponent<RectTransform>();

        if (StackProperties == null)
        {
            StackProperties = new ItemSlotStackCount.StackCountProperties();
        }

        _window = transform.GetComponentByInterfaceInAncestors<ISimpleWindow>();
        if (_window != null)
        {
            _uiBuilder = _window.GetUIBuilder();
        }

        // When RefList exists its builder replaces the one from the window, so the window's
        // builder is kept only while RefList is null.
        if(Singleton<RuntimeAssetManager>.Instance.RefList != null)
        {
            _uiBuilder = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;
        }

        // Read once here, so changing DisableTooltips after Awake does not add or remove the
        // tooltip.
        if (!DisableTooltips)
        {
            gameObject.GetOrAddComponent<ItemSlotTooltip>();
        }
        else
        {
            gameObject.TryDestroyComponent<ItemSlotTooltip>();
        }
    }

    public virtual void OnEnable()
    {
        Refresh(true);
    }

    public virtual void OnDisable()
    {
        SetItem(null);
    }

    public virtual void SetItem(ItemObject item)
    {
        // The same item returns early, so it is not subscribed twice and no refresh is triggered.
        if (Item == item)
        {
            return;
        }

        // The old item is unsubscribed before it is replaced, so its updates stop reaching this
        // slot.
        if (Item != null)
        {
            Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, Item);
        }

        Item = item;

        if (Item != null)
        {
            Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, Item);
        }

        Refresh();
    }

    // What portion of the source image should we cut for the item sprite
    public virtual Rect GetUVRect()
    {
        return new Rect(0f, 0f, 1f, 1f);
    }

    // Position on the slot of the top left item point
    public virtual Coord GetSlotOffset()
    {
        return Coord.Zero;
    }

    public virtual bool IsSpatial()
    {
        return false;
    }

    /// <summary>
    /// Disabling the slot clears its item first, which releases the item subscription.
    /// </summary>
    public virtual void LateUpdate()
    {
        // Several Refresh calls in one frame still give a single Invalidated call here.
        if (Dirty)
        {
            if (Invalidated != null)
            {
                Invalidated();
            }
        }
        Dirty = false;
    }

    public virtual bool HasSpace(IItemComponentObject item, Coord offset)
    {
        return true;
    }
}
