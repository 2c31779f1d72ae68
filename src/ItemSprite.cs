/*
 * Draws an item's rendered image inside a slot and acts as the consumer for ItemRenderManager. On
 * invalidation it chooses the source, requests a render and applies icon effects. The source is
 * the item when it has a unique appearance and the generator otherwise. SlowUpdate retries
 * invalidations deferred by a zero-size rect and keeps the render alive for visible, filled slots.
 * Update fades alpha for hidden slots and toggles the loading image until a texture arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq; using System;

public class ItemSprite : ItemSlotComponent, IItemRenderConsumer
    {
        public Image LoadingImage;

        public bool TakeNativeAspect;

        [NonSerialized]
        public RectTransform RectTransform;
        /// <summary>
        /// The current render source; null means nothing is drawn, and a render that arrives then
        /// is discarded.
        /// </summary>
        protected IItemComponentObject Object;
        protected Coord ObjectIconSize;

        /// <summary>
        /// Pixels per icon cell used when TakeNativeAspect sizes the image.
        /// </summary>
        public float NativeResolution = 64f;

        private HurtRawImage _image;
        private float _targetAlpha = 1.0f;
        /// <summary>
        /// Set when invalidation ran before the slot had a size; SlowUpdate runs it again.
        /// </summary>
        private bool _dirty;
        private bool _isVisibleCache = true;

        protected void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        
            _image = gameObject.GetOrAddComponent<HurtRawImage>();
            _image.enabled = false;
        }

        public override float SlowUpdate(float tickSizes)
        {
            if (_dirty)
            {
                _dirty = false;
                OnInvalidated();
            }

            _isVisibleCache = Slot.IsVisible();

            if (!Slot.IsEmpty() && _isVisibleCache)
            {
                // When the existing render cannot be kept alive, a new one is requested.
                if (!Singleton<ItemRenderManager>.Instance.KeepAlive(this))
                {
                    Singleton<ItemRenderManager>.Instance.RequestItemRender(this, OnItemRenderReceived);
                }
                // Returns 100 for a filled, visible slot and 1 otherwise.
                return 100f;
            }
            return 1f;
        }

        protected override void Initialise()
        {
            _image.SetIconEffects<IIconEffect>(null);
            _image.SetSource();
        }

        protected override void OnInvalidated()
        {
            // A zero-size slot rect cannot be laid out yet, so the work waits for the next
            // SlowUpdate.
            if (Slot.RectTransform.rect.size == Vector2.zero)
            {
                _isVisibleCache = true;
                _dirty = true;
                return;
            }

            _isVisibleCache = Slot.IsVisible();
            _image.uvRect = Slot.GetUVRect();
            var item = Slot.GetItem();

            Inventory ownerInventory = null;
            // Items without a unique appearance share their generator's image.
            if (item != null && item.HasUniqueAppearance())
            {
                ownerInventory = item.GetContainer();
                Object = item;
            }
            else
            {
                Object = Slot.GetGenerator();
            }

            if (Object == null)
            {
                Object = null;
                ObjectIconSize = Coord.One;
                _image.SetIconEffects<IIconEffect>(null);
                _image.SetSource();
                return;
            }

            Singleton<ItemRenderManager>.Instance.RequestItemRender(this, OnItemRenderReceived);

            _image.ClearEffects();
            _image.SetEffectsForObject(Object, Slot.GetUIBuilder());

            // Unique items also get effects tied to the GameObject of the inventory that holds
            // them.
            if (ownerInventory != null)
            {
                _image.SetEffectsForGameObject(Object, ownerInventory.gameObject, Slot.GetUIBuilder());
            }

            ObjectIconSize = Object.GetIconSize();

            if (TakeNativeAspect)
            {
                var size = (Vector2)ObjectIconSize.Reduce();

                // The wider side is scaled to 1, e.g. a reduced size of (2,1) becomes (1,0.5).
                if (size.x > 1f)
                {
                    size.y = size.y / size.x;
                    size.x = 1f;
                }

                var parentSize = RectTransform.parent.GetComponent<RectTransform>().sizeDelta;

                RectTransform.sizeDelta = size * NativeResolution;

                // Centres the image in its parent, e.g. size (64,32) in a 64x64 parent gives diff
                // (0,32) and anchoredPosition (0,-16).
                var diff = parentSize - RectTransform.sizeDelta;

                RectTransform.anchoredPosition = -diff / 2;
            }
        }

        public void Update()
        {
            // Hidden slots fade to 0.25 alpha at 0.1 per frame, e.g. 1 down to 0.25 in 8 frames.
            _targetAlpha = _isVisibleCache ? 1f : 0.25f;

            if (Math.Abs(_image.color.a - _targetAlpha) > 0.01f)
            {
                _image.color = _image.color.WithAlpha(Mathf.MoveTowards(_image.color.a, _targetAlpha, 0.1f));
            }

            // The loading image shows while there is a source but no texture yet.
            var shouldShowLoading = Object != null && _image.texture == null;

            if (LoadingImage && shouldShowLoading != LoadingImage.gameObject.activeSelf)
            {
                LoadingImage.gameObject.SetActive(shouldShowLoading);
            }
        }

        private void OnItemRenderReceived(ItemRenderManager.ItemRenderInfo info)
        {
            // The source may have been cleared by OnDisable or an invalidation while the render
            // was pending.
            if (Object == null)
            {
                _image.SetSource(null);
                return;
            }

            _image.SetSource(info);
        }

        public IItemComponentObject GetComponentSource()
        {
            if (Object != null)
            {
                // if the item is not deserialized
                var item = Object as ItemObject;
                // An item that is not yet deserialized gives no source, and render sizes fall back
                // to the slot's rect.
                if (item != null && !item.IsDeserialized())
                {
                    return null;
                }
            }

            return Object;
        }

        public int GetItemRenderWidth()
        {
            Vector2 size;

            size = Slot.RectTransform.rect.size;

            var source = GetComponentSource();

            if (Slot == null || source == null)
            {
                // Render sizes are twice the pixel size, e.g. a 48-wide slot gives 96.
                return Mathf.RoundToInt(size.x) * 2;
            }

            // If we are taking in the native aspect of the item sprite (because were for example drawing in a context that is too small for it.
            if (TakeNativeAspect)
            {
                // For example, NativeResolution 64 and an icon 2 cells wide give 64*2 = 128,
                // doubled to 256.
                return Mathf.RoundToInt(NativeResolution*source.GetIconSize().X)*2;
            }

            if (Slot.IsSpatial())
            {
                // Spatial slots span the icon's width in cells, e.g. 48 px and 2 cells give 192.
                return Mathf.RoundToInt(size.x * source.GetIconSize().X) * 2;
            }

            return Mathf.RoundToInt(size.x) * 2;
        }

        public int GetItemRenderHeight()
        {
            Vector2 size;

            size = Slot.RectTransform.rect.size;

            var source = GetComponentSource();

            if (Slot == null || source == null)
            {
                return Mathf.RoundToInt(size.y) * 2;
            }

            // If we are taking in the native aspect of the item sprite (because were for example drawing in a context that is too small for it.
            if (TakeNativeAspect)
            {
                // Same sizing as the width, using the icon's height in cells.
                return Mathf.RoundToInt(NativeResolution * source.GetIconSize().Y) * 2;
            }

            if (Slot.IsSpatial())
            {
                return Mathf.RoundToInt(size.y * source.GetIconSize().Y) * 2;
            }

            return Mathf.RoundToInt(size.y) * 2;
        }

        public void OnDisable()
        {
            if (_image != null)
            {
                _image.SetSource();
            }
            // Clearing Object makes any render that arrives later be discarded.
            Object = null;
        }
    }
