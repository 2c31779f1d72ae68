/*
 * Writes the stack count text for a slot, following the slot's StackCountProperties. Spatial items
 * show text only in their main cell. Empty or invisible slots show "0", "0 / ?" or "0 / N", or
 * nothing. Filled slots show the size, optionally with a maximum. Visibility is set through a
 * CanvasGroup alpha, not by deactivating the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[SDKScript]
public class ItemSlotStackCount : ItemSlotComponent
    {
        /// <summary>
        /// Per-slot display settings read from Slot.StackProperties on each invalidation.
        /// </summary>
        [Serializable]
        public class StackCountProperties
        {
            public bool ShowEmptyCount;

            public bool ShowMaxStack;

            /// <summary>
            /// A negative value means no override: empty slots show "?" and filled slots show the
            /// slot's own maximum.
            /// </summary>
            public int MaxStackOverride = -1;
        }

        private Text _text;
        private CanvasGroup _canvasGroup;

        protected override void Initialise()
        {
            _text = GetComponent<Text>();
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        }

        protected override void OnInvalidated()
        {
            var item = Slot.GetItem();
            if (item != null && Slot.IsSpatial())
            {
                var iconSize = item.GetIconSize();
                var slotOffset = Slot.GetSlotOffset();

                // If this isn't the main slot, we don't want to display anything for spatial items,
                if (slotOffset != (iconSize - Coord.One))
                {
                    _canvasGroup.alpha = 0;
                    return;
                }
            }

            var properties = Slot.StackProperties;

            var text = string.Empty;
            if (Slot.IsEmpty() || !Slot.IsVisible())
            {
                var emptyMax = string.Empty;
                if (properties.ShowEmptyCount)
                {
                    if (properties.ShowMaxStack)
                    {
                        if (properties.MaxStackOverride < 0)
                        {
                            emptyMax = string.Format("0 / ?");
                        }
                        else
                        {
                            emptyMax = string.Format("0 / {0}", properties.MaxStackOverride);
                        }
                    }
                    else
                    {
                        emptyMax = "0";
                    }
                }

                text = emptyMax;
            }
            else
            {
                var size = Slot.GetStackSize();
                var max = Slot.GetMaxStackSize();

                var itemString = size.ToString();
                // With ShowMaxStack and no override, 5 of 10 shows "5 / 10"; with override 20 it
                // shows "5 / 20".
                if (properties.ShowMaxStack)
                {
                    itemString = string.Format("{0} / {1}",
                        itemString,
                        properties.MaxStackOverride >= 0 ? properties.MaxStackOverride : max);
                }

                // Hide the text when ShowEmptyCount and ShowMaxStack are both false and the stack size is 1 or less.
                if (!properties.ShowEmptyCount && !properties.ShowMaxStack && size <= 1)
                    itemString = string.Empty;

                text = itemString;
            }



            if (!string.IsNullOrEmpty(text))
            {
                _canvasGroup.alpha = 1;
                // The Text is assigned only when the string changes.
                if (_text.text != text)
                {
                    _text.text = text;
                }
            }
            else
            {
                _canvasGroup.alpha = 0;
            }
        }
    }
