/*
 * Sets an overlay image on a slot. Slots that are empty or have no generator show the slot's
 * default sprite. Slots with an item show the first overlay image that one of the item's
 * IItemIconOverlay components enables. Everything else is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ItemSlotSlotOverlay : ItemSlotComponent
    {
        private Image _image;
        /// <summary>
        /// Reused on each invalidation and cleared first, so overlay lookups do not allocate a new
        /// list.
        /// </summary>
        private List<IItemIconOverlay> _overlayBuffer = new List<IItemIconOverlay>();

        protected override void Initialise()
        {
            _image = GetComponent<Image>();
        }

        protected override void OnInvalidated()
        {
            if (Slot.IsEmpty() || Slot.GetGenerator() == null)
            {
                _image.sprite = Slot.GetDefaultSprite();

                // The default sprite may be null, in which case the overlay is hidden.
                gameObject.SetActive(_image.sprite != null);
                return;
            }

            var slotOffset = Slot.GetSlotOffset();

            var item = Slot.GetItem();
            if (item != null)
            {
                // For spatial items only the cell at X 0 and the last row shows the overlay, e.g.
                // a 2x3 icon uses offset (0,2).
                if (Slot.IsSpatial() && !(slotOffset.X == 0 && slotOffset.Y == item.GetDataProvider().IconSize.Y - 1))
                 {
                    gameObject.SetActive(false);
                    _image.sprite = null;
                    return;
                 }

                _overlayBuffer.Clear();
                var overlaysCollection = item.GetComponentsByInterface(_overlayBuffer);

                // The first enabled overlay wins; later ones are not checked. Null entries are
                // skipped.
                foreach (var overlayElement in overlaysCollection)
                {
                    if (overlayElement == null) continue;
                    if (overlayElement.IconOverlayIsEnabled(item))
                    {
                        _image.sprite = overlayElement.GetIconOverlayImage();

                        gameObject.SetActive(_image.sprite != null);

                        return;
                    }
                }
            }

            // Reached when there is no item (generator only) or no overlay is enabled.
            gameObject.SetActive(false);
            _image.sprite = null;
        }
    }
