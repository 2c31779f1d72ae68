/*
 * Shows a rendered item icon inside a UI rect and keeps it current. SetItem moves the item-manager
 * subscription from the old object to the new one, renders the item's generator in place of an
 * item that has no unique appearance, gathers icon effects and requests a render. The render
 * manager answers through OnRender, which hands the result to the attached HurtRawImage. Item
 * updates request a fresh render and item destruction clears the sprite through SetItem(null).
 * SlowUpdate renews the render request while an object is set, and Awake must run before SetItem
 * because it creates the image.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[SDKScript]
public class ExplicitItemSprite : SlowUpdater, IItemRenderConsumer, IItemUpdateSubscriber
{
    IItemComponentObject _object;
    HurtRawImage _image;
    RectTransform _rectTransform;

    public IntPair RenderSize = new IntPair(128, 128);

    /// <summary>
    /// Static, so every sprite shares this one list; SetEffectsForObject clears and refills it, and
    /// it holds only the latest object's effects.
    /// </summary>
    static List<IIconEffect> _iconEffectBuffer = new List<IIconEffect>();
    HurtUIBuilder __uiBuilder;

    protected HurtUIBuilder UIBuilder
    {
        get
        {
            // Looked up from the runtime asset manager on first use and then cached for the life
            // of the component.
            if (__uiBuilder == null)
            {
                __uiBuilder = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;
            }
            return __uiBuilder;
        }
    }

    /// <summary>
    /// Setting the object already shown changes nothing and keeps its subscription; otherwise the
    /// old subscription is dropped first.
    /// </summary>
    public void SetItem(IItemComponentObject obj)
    {
        if ((object)_object == (object)obj)
        {
            return;
        }

        // Only a value stored in _object that is an ItemObject was subscribed further down, so
        // only that case needs unsubscribing.
        ItemObject existingItemObject = _object as ItemObject;
        if (existingItemObject != null)
        {
            Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, existingItemObject);
        }

        _object = obj;

        // An item without a unique appearance is rendered as its generator, and the subscription
        // below then follows whatever _object ends up holding.
        ItemObject io = _object as ItemObject;
        if (io != null && !io.HasUniqueAppearance())
        {
            _object = io.Generator;
        }

        // Drops the previous picture so the old item is not shown while the new render is pending.
        _image.SetSource(null);

        if (obj != null)
        {
            // Effects come from obj as passed, not from the generator that may have replaced it in
            // _object.
            SetEffectsForObject(obj);
        }

        ItemObject newItemObject = _object as ItemObject;
        if (newItemObject != null)
        {
            Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, newItemObject);
        }

        // With a null object this clears the image and its effects instead of requesting a render.
        this.OnInvalidated();
    }

    protected void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _image = gameObject.GetOrAddComponent<HurtRawImage>();
    }

    protected void OnInvalidated()
    {
        if (_object == null)
        {
            _image.SetSource(null);
            _image.SetIconEffects<IIconEffect>(null);
            return;
        }

        Singleton<ItemRenderManager>.Instance.RequestItemRender(this, new ItemRenderManager.OnRenderReceivedDelegate(OnRender));
    }

    void SetEffectsForObject(IItemComponentObject obj)
    {
        _iconEffectBuffer.Clear();

        if (obj == null)
        {
            _image.SetIconEffects<IIconEffect>(_iconEffectBuffer);
            return;
        }

        UIBuilder.GetEffectsForItem(obj, _iconEffectBuffer);
        _image.SetIconEffects<IIconEffect>(_iconEffectBuffer);
    }

    void OnRender(ItemRenderManager.ItemRenderInfo info)
    {
        _image.SetSource(info);
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (_object == null)
        {
            return 0;
        }

        // KeepAlive returning false means the render manager no longer holds a request for this
        // consumer, so a new one is made; 0.1 is returned while an object is set and 0 when there
        // is none.
        if (!Singleton<ItemRenderManager>.Instance.KeepAlive(this))
        {
            Singleton<ItemRenderManager>.Instance.RequestItemRender(this, new ItemRenderManager.OnRenderReceivedDelegate(OnRender));
        }
        return 0.1f;
    }

    public IItemComponentObject GetComponentSource()
    {
        return _object;
    }

    /// <summary>
    /// Twice the rounded rect size: a 64.4 x 50.6 rect gives RoundToInt values of 64 and 51, so a
    /// 128 x 102 render is requested.
    /// </summary>
    public int GetItemRenderWidth()
    {
        var size = _rectTransform.rect.size;
        return Mathf.RoundToInt(size.x) * 2;
    }

    public int GetItemRenderHeight()
    {
        var size = _rectTransform.rect.size;
        return Mathf.RoundToInt(size.y) * 2;
    }

    public void OnDisable()
    {
        // Captured before _object is cleared, so the unsubscribe below can still reach the item.
        ItemObject io = _object as ItemObject;

        _object = null;
        _image.SetSource(null);

        if (io != null)
        {
            Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, io);
        }
    }

    public void ItemUpdated(ItemObject item)
    {
        OnInvalidated();
    }

    /// <summary>
    /// SetItem(null) unsubscribes, and its OnInvalidated call clears both the texture and the
    /// effects.
    /// </summary>
    public void ItemDestroyed(ItemObject item)
    {
        SetItem(null);
    }
}
