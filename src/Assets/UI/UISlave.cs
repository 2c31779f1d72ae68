/*
 * Keeps this RectTransform sized and placed to match Master, with Padding added, and runs in edit
 * mode as well. Both axes are scaled by Master's x scale; for example, a 100x50 master with
 * (10,10) padding at scale 2 gives (220,120).
 */
using UnityEngine;

namespace Assets.UI
{
    [ExecuteInEditMode]
    public class UISlave : MonoBehaviour
    {
        public RectTransform Master;
        public Vector2 Padding;

        RectTransform __rectTransform;

        /// <summary>
        /// Looks up the component on first use and caches it.
        /// </summary>
        RectTransform RectTransform
        {
            get
            {
                if (__rectTransform == null)
                {
                    __rectTransform = GetComponent<RectTransform>();
                }

                return __rectTransform;
            }
        }

        private Vector2 _lastSize;

        public void Update()
        {
            var rect = Master.rect;
            var desiredSize = new Vector2(rect.width + Padding.x, rect.height + Padding.y) * Master.localScale.x;

            // sizeDelta is written only when the computed size changes.
            if (desiredSize != _lastSize)
            {
                RectTransform.sizeDelta = desiredSize;
                _lastSize = desiredSize;
            }

            if (RectTransform.position != Master.position)
            {
                RectTransform.position = Master.position;
            }
        }
    }
}
