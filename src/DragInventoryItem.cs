using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Singleton that follows the pointer during an item drag. It works out the hovered slot and the
/// predicted move, stack, insert or drop outcome, then applies it in OnDrop.
/// </summary>
public class DragInventoryItem : Singleton<DragInventoryItem>, IItemRenderConsumer
{
    private HurtRawImage _itemImage;
    private RectTransform _itemImageRectTransform;
    private CanvasGroup _canvasGroup;
    private Text _countText;
    private RectTransform _transform;

    public float UpdateTimeInterval = 0.1f;
    public float UpdateDistance = 10f;

    private float _lastUpdateTime = -1;
    private Vector3 _lastDragPosition = new Vector3(float.MinValue, float.MinValue);

    private List<RaycastResult> _raycastCache = new List<RaycastResult>();

    private List<Vector2> _castPoints = new List<Vector2>();

    // These children are not representations of the information of the dragged item. They have to be set to
    // the color of the dragged item's rarity tier
    public List<RawImage> IconSlaves = new List<RawImage>();

    private Vector2 _lastSizeDelta;
    private Vector2 _spriteOffset;

    // The actual size of the item icon, used for callback checking
    private Coord _renderSize;

    // The object the user clicked on in the GUI and is currently dragging around the screen
    public ItemSlot SourceSlot { get; private set; }
    public ItemObject Source { get; private set; }

     // Slot we are currently hovering over
    public BaseSlot FocusedSlot
    {
        get
        {
            return CurrentSlot ?? LastSlot;
        }
        // LastSlot keeps the previous non-null hover, so FocusedSlot still points to a slot while
        // the pointer is over empty space. On the first assignment LastSlot takes the new value,
        // so it is never null once a slot has been focused.
        set
        {
            if (value == CurrentSlot)
            {
                return;
            }

            LastSlot = CurrentSlot;

            CurrentSlot = value;
            if (LastSlot == null)
            {
                LastSlot = value;
            }
        }
    }

    // Slot we are currently hovering over
    public BaseSlot CurrentSlot { get; private set; }
    // Slot we last hovered on previously
    public BaseSlot LastSlot { get; private set; }

    // States generated per-frame, used in end-of-drag callbacks to determine the outcome of the drag
    public EMoveTestResult MoveResult { get; private set; }
    public bool CanInsert { get; private set; }
    public bool CanStack { get; private set; }
    public Sprite GenericActionSprite { get; private set; }
    public bool IsDrop { get; set; }
    public Coord DropOffset { get; private set; }

    public override void Awake()
    {
        base.Awake();

        _itemImage = GetComponentInChildren<HurtRawImage>();
        _itemImageRectTransform = _itemImage.transform.parent.GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
        _transform = GetComponent<RectTransform>();
        _countText = GetComponentInChildren<Text>();
        // Width and height are swapped on purpose to park the icon off screen until the first drag
        // update.
        _transform.position = new Vector3(Screen.height, Screen.width);
    }

    public void StartDrag(PointerEventData eventData, ItemSlot producer)
    {
        _canvasGroup.alpha = 0;
        _lastSizeDelta = Vector2.zero;

        _castPoints.Clear();

        _itemImage.SetSource(null);

        foreach (var b in IconSlaves)
        {
            b.texture = null;
            b.enabled = false;
        }

        var inventory = producer.Storage;
        // A slot that cannot be taken from, or an empty one, leaves Source null. UpdateDrag then
        // keeps the icon hidden.
        if (!inventory.CanTake(producer.GetSlotNumber()))
        {
            return;
        }

        var item = inventory.GetSlot(producer.GetSlotNumber());
        if (item == null)
        {
            return;
        }

        FocusedSlot = producer;
        SourceSlot = producer;
        Source = item;

        Rect totalRect = producer.GetItemScreenRect(Source, SourceSlot.GetSlotOffset());

        // Center to top-left center position normalized
        Vector2 pos = totalRect.center - eventData.pressPosition;
        pos = new Vector2(pos.x / totalRect.width, pos.y / totalRect.height);
        _spriteOffset = pos;

        producer.PopulateCastPoints(_castPoints, totalRect);

        // Center to cast point top-left center position normalized
        for (int i = 0; i < _castPoints.Count; ++i)
        {
            Vector2 point = _castPoints[i];
            UIDebug.Point(string.Format("castPoint{0}", i), point, Color.green, 5f, 4f);

            // point = point - panel
            point -= eventData.pressPosition;

            // normalized
            point = new Vector2(point.x / totalRect.width, point.y / totalRect.height);

            _castPoints[i] = point;
        }

        // Stacks of one show no count.
        _countText.text = item.StackSize > 1 ? item.StackSize.ToString() : string.Empty;

        var rarityCol = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.GetRarityColor(item.GetRarity());

        // Force color set prior to render step
        for (int i = 0; i < IconSlaves.Count; i++)
        {
            IconSlaves[i].color = rarityCol;
        }

        SourceSlot.OnItemDragStart();
    }

    private void OnRenderReceived(ItemRenderManager.ItemRenderInfo info)
    {
        _itemImage.SetSource(info);
        _itemImage.ClearEffects();
        _itemImage.SetEffectsForObject(Source, Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder);
    }

    public Coord GetSourceIconSize()
    {
        if (!FocusedSlot.IsSpatial() && !FocusedSlot.ItemSprite.TakeNativeAspect)
        {
            return Coord.One;
        }

        return Source.GetIconSize();
    }

    private void UpdateActiveSlot()
    {
        float time = Time.time;
        // Rate-limited: slot raycasts rerun only after UpdateTimeInterval seconds and a move of at
        // least UpdateDistance pixels. Both conditions must hold.
        if (time < _lastUpdateTime + UpdateTimeInterval)
        {
            return;
        }

        var pos = transform.position;
        var dif = _lastDragPosition - pos;
        if (dif.sqrMagnitude < UpdateDistance * UpdateDistance)
        {
            return;
        }

        _lastDragPosition = pos;
        _lastUpdateTime = time;

        Rect totalRect;
        if (FocusedSlot.CanPut(Source))
        {
            totalRect = FocusedSlot.GetItemScreenRect(Source, SourceSlot.GetSlotOffset());
        }
        else
        {
            totalRect = SourceSlot.GetItemScreenRect(Source, SourceSlot.GetSlotOffset());
        }

        var eventSystem = Singleton<EventSystemManager>.Instance.EventSystem;

        IsDrop = false;

        // Drop off is relevant to the current hovered cell, we don't want to reset this until we drop
        DropOffset = Coord.Zero;
        if (SourceSlot.ItemSprite.TakeNativeAspect)
        {
            int x = 0;
            var size = Source.GetIconSize();
            // Native-aspect items anchor on their bottom row. For example, an icon 3 cells tall
            // gives an offset of (0, -2).
            DropOffset = new Coord(x, -(size.Y - 1));
        }

        // Use the original offset from the slot we first picked up from
        Coord slotOffset = SourceSlot.GetSlotOffset() + DropOffset;

        // Start drop as true, drop back to false if any rect cast is valid
        IsDrop = true;

        BaseSlot currentSlot = null;
        bool currentSlotCanPut = false;
        for (int i = 0; i < _castPoints.Count; ++i)
        {
            Vector2 point = _castPoints[i];

            // pos + castPoint
            point = _transform.position.xy() + new Vector2(point.x * totalRect.width, point.y * totalRect.height);

            _raycastCache.Clear();
            eventSystem.RaycastAll(point, _raycastCache);
            if (_raycastCache.Count == 0)
            {
                continue;
            }

            IsDrop = false;
            for (int j = 0; j < _raycastCache.Count; ++j)
            {
                var raycastResult = _raycastCache[j];
                var newSlot = raycastResult.gameObject.GetComponent<BaseSlot>();
                if (!newSlot)
                {
                    continue;
                }

                bool canPut = newSlot.HasSpace(Source, slotOffset) && newSlot.CanPut(Source);
                // The first slot hit wins, but a later slot that accepts the item replaces one
                // that does not. Among slots that both accept the item, the first one stays.
                if (currentSlot == null || (!currentSlotCanPut && canPut != false))
                {
                    currentSlot = newSlot;
                    currentSlotCanPut = canPut;
                }
            }
        }

        // Assigning null here sets CurrentSlot to null while LastSlot keeps the last slot, which
        // OnDrop relies on to tell a world drop from a slot drop.
        FocusedSlot = currentSlot;
    }

    // States used in callbacks to determine what the outcome of the drag was, do not read outside of the end-of-drag callbacks
    private void UpdateDragVars()
    {
        // Proxy slots decide only move validity. CanStack, CanInsert and GenericActionSprite keep
        // the values from the last ItemSlot, or the values reset in UpdateDrag.
        var proxySlot = CurrentSlot as ProxySlot;
        if (proxySlot)
        {
            MoveResult = proxySlot.CanPut(Source) ? EMoveTestResult.Valid : EMoveTestResult.Invalid;
            return;
        }

        var itemSlot = CurrentSlot as ItemSlot;

        if (itemSlot)
        {
            Coord slotOffset = SourceSlot.GetSlotOffset() + DropOffset;
            // Non-spatial slots ignore the grab and drop offsets and target their own index.
            if (!itemSlot.IsSpatial())
            {
                slotOffset = Coord.Zero;
            }

            Coord hotCoord = itemSlot.Storage.GetCoordFromIndex(itemSlot.SlotNumber) + slotOffset;
            int hotIndex = itemSlot.Storage.GetIndexFromCoord(hotCoord);

			CanStack = itemSlot.Storage.CanStackItem(SourceSlot.Storage, hotIndex, SourceSlot.GetSlotNumber());
			CanInsert = itemSlot.Storage.CanInsertItem(SourceSlot.Storage, hotIndex, SourceSlot.GetSlotNumber());
			MoveResult = itemSlot.Storage.CanMoveItem(SourceSlot.Storage, hotIndex, SourceSlot.GetSlotNumber());

            IItemDragActionable tmp;
			GenericActionSprite = itemSlot.Storage.CanApplyGenericAction(SourceSlot.Storage, hotIndex, SourceSlot.GetSlotNumber(), out tmp);
        }
    }

    public void UpdateDrag(PointerEventData eventData)
    {
        // The flags are reset every frame, so a frame with no valid target reports Invalid with no
        // stack or insert.
        MoveResult = EMoveTestResult.Invalid;
        CanInsert = false;
        CanStack = false;

        // Lets a failed or finished drag end quietly without computing anything.
        if (SourceSlot == null || Source == null)
        {
            SourceSlot = null;
            Source = null;
            _canvasGroup.alpha = 0f;
            return;
        }

        _canvasGroup.alpha = 1;
        _transform.position = eventData.position.Round();

        // The order matters: the active slot must be resolved before the outcome is predicted and
        // the sprite is sized for that slot.
        UpdateActiveSlot();

        UpdateDragVars();

        UpdateItemSprite(eventData.position);
    }

    // Let the source slot be contextually sensible about how to display it.
    private void UpdateItemSprite(Vector2 mousePos)
    {
        Rect totalRect;
        if (FocusedSlot.CanPut(Source))
        {
            totalRect = FocusedSlot.GetItemScreenRect(Source, Coord.Zero);
        }
        else
        {
            totalRect = SourceSlot.GetItemScreenRect(Source, Coord.Zero);
        }

        var offset = new Vector2(_spriteOffset.x * totalRect.width, _spriteOffset.y * totalRect.height);

        // Center sprite on mouse position
        _itemImageRectTransform.position = mousePos + offset;

        // don't render off an invalid slot's rect
        if (FocusedSlot != SourceSlot && !FocusedSlot.CanPut(Source))
        {
            return;
        }

        Vector2 size = new Vector2(totalRect.width, totalRect.height);
        // The render target is twice the on-screen size.
        _renderSize = new Coord(Mathf.RoundToInt(size.x * 2), Mathf.RoundToInt(size.y * 2));

        // A new render is requested only when the size changes. Otherwise the existing render is
        // kept alive.
        if (_lastSizeDelta != size)
        {
            // Actual size of the slot we are hovering
            _itemImageRectTransform.sizeDelta = size;

            _itemImage.SetSource(null);
            Singleton<ItemRenderManager>.Instance.RequestItemRender(this, OnRenderReceived);
        }
        else
        {
            Singleton<ItemRenderManager>.Instance.KeepAlive(this);
        }

        _lastSizeDelta = size;

        // Bring the hovered object to the front of the canvas object list, ensuring that it appears on-top
        _itemImageRectTransform.SetAsLastSibling();
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (SourceSlot == null)
        {
            return;
        }

        // The drop goes to the hovered slot's receiver when there is one. A world drop happens
        // only when no slot is hovered and every cast point missed the UI.
        if (CurrentSlot != null)
        {
            var receiverInterface = CurrentSlot.GetComponentByInterface<IItemSlotDragReceiver>();
            if (receiverInterface != null)
            {
                receiverInterface.OnItemDragEnded(SourceSlot, DropOffset);
            }
        }
        else if (IsDrop)
        {
            var playerRef = GameManagerUtilities.PlayerRefCache();
            SourceSlot.Storage.DropSlot(SourceSlot.GetSlotNumber(), playerRef.PlayerCamera.SimData.FireDirectionWorldSpace);
        }

        // A reference is kept because the source is cleared before its refresh, so the refresh
        // sees the drag already finished.
        var oldSourceSlot = SourceSlot;

        // Clear self-state
        Source = null;
        SourceSlot = null;

        // Force a refresh on the original slot
        oldSourceSlot.Refresh();

        _canvasGroup.alpha = 0;
    }

    private void Update()
    {
        // Cancels the drag whenever UI focus is lost.
        if (SourceSlot == null || !Singleton<UIFocusManager>.Instance.UIFocused)
        {
            TearDown();
        }
    }

    private void TearDown()
    {
        // Force a refresh on the original slot
        if (SourceSlot != null)
        {
            SourceSlot.Refresh();
        }

        Source = null;
        SourceSlot = null;

        _canvasGroup.alpha = 0;
    }

    public IItemComponentObject GetComponentSource()
    {
        // Items without a unique appearance render from their generator.
        if (Source != null && !Source.HasUniqueAppearance())
        {
            return Source.Generator;
        }

        return Source;
    }

    public int GetItemRenderWidth()
    {
        if (SourceSlot == null || (CurrentSlot == null && LastSlot == null))
        {
            return 0;
        }

        return _renderSize.X;
    }

    public int GetItemRenderHeight()
    {
        if (SourceSlot == null || (CurrentSlot == null && LastSlot == null))
        {
            return 0;
        }

        return _renderSize.Y;
    }

    private void OnDisable()
    {
        TearDown();
    }
}
