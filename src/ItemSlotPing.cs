/*
 * Shows a coloured, fading highlight behind a slot's RectTransform, taken from the object pool. A
 * static cache keyed by the target RectTransform lets a slot have only one ping at a time: pinging
 * again restarts the same one. Update fades it out over Timeout seconds and then Cleanup removes
 * the cache entry and returns the object to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[SDKScript]
public class ItemSlotPing : MonoBehaviour
    {
        private RectTransform _targetRectTransform;

        private CanvasGroup _canvasGroup;
        private float _fadeTimer;
        private RectTransform _rectTransform;
        private Image _image;

        public float Timeout = 5;

        /// <summary>
        /// Shared across all pings; an entry lives from Ping until Cleanup of that ping.
        /// </summary>
        private static Dictionary<RectTransform, ItemSlotPing> _cache = new Dictionary<RectTransform, ItemSlotPing>();

        public void Awake()
        {
            _image = GetComponent<Image>();
            _rectTransform = GetComponent<RectTransform>();
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.interactable = false;
        }

        public void Update()
        {
            _fadeTimer -= Time.deltaTime;

            // Alpha falls linearly with the remaining time, e.g. Timeout 5 and 2.5 s left gives
            // 0.5.
            _canvasGroup.alpha = Mathf.Clamp01(_fadeTimer/Timeout);

            if (_fadeTimer < 0)
                Cleanup();
        }

        public void SetTarget(RectTransform rectTransform, Color color)
        {
            _targetRectTransform = rectTransform;
            _image.color = color;
            _fadeTimer = Timeout;
            // Size and position come from the target's world rect, set before parenting so the
            // ping lands over the target.
            var rect = _targetRectTransform.GetWorldRect();
            _rectTransform.position = rect.center;
            _rectTransform.sizeDelta = rect.size;
            _rectTransform.SetParent(_targetRectTransform);
            // First sibling draws before the target's other children, so the ping sits behind the
            // slot contents.
            _rectTransform.SetAsFirstSibling();
        }

        public static void Ping(BaseSlot slot)
        {
            var builder = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;

            var rectTransform = slot.RectTransform;

            ItemSlotPing slotPing;
            // A slot already showing a ping reuses it, and SetTarget below resets its timer to
            // full.
            if (!_cache.TryGetValue(rectTransform, out slotPing))
            {
                var slotObject = Singleton<GameObjectPool>.Instance.GetPooledObject(builder.SlotPingObject);

                slotPing = slotObject.GetComponent<ItemSlotPing>();

                _cache[rectTransform] = slotPing;
            }

            slotPing.SetTarget(rectTransform, builder.BadColor);
        }

        public static void Clear(RectTransform rectTransform)
        {
            ItemSlotPing slotPing;
            if (_cache.TryGetValue(rectTransform, out slotPing))
            {
                slotPing.Cleanup();
            }
        }

        public void Cleanup()
        {
            // Only a ping with a target owns a cache entry and a pooled object, so a second
            // Cleanup call does nothing.
            if (_targetRectTransform != null)
            {
                _cache.Remove(_targetRectTransform);
                _targetRectTransform = null;
                Singleton<GameObjectPool>.Instance.ReturnObject(gameObject);
            }
        }

        /// <summary>
        /// A pooled instance that is enabled again drops any target it still holds before it is
        /// reused.
        /// </summary>
        public void OnEnable()
        {
            Cleanup();
        }
    }
