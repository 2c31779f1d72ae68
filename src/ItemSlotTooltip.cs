/*
 * Shows the shared ItemTooltip window while the pointer is over a slot. For an item it passes a
 * comparison item from the focused player's storage; for a generator it shows the generator alone.
 * While hovering, an invalidation that changes the slot's item object refreshes the tooltip. Exit
 * and disable hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class ItemSlotTooltip : ItemSlotComponent, IPointerEnterHandler, IPointerExitHandler
    {
        private bool _isOver;
        private ItemObject _currentItem;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isOver = true;
            // Hover is recorded even during a drag, so a later invalidation can still show the
            // tooltip.
            if (Singleton<DragInventoryItem>.Instance.SourceSlot != null) return;
            ShowTooltip();
        }

        private void ShowTooltip()
        {
            _isOver = true;

            var window = WindowManager.GetWindow<ItemTooltip>();

            var worldRect = Slot.RectTransform.GetWorldRect();

            var targetItem = Slot.GetItem();
            if (targetItem != null)
            {
                var storage = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.Storage;
                
                var compareItem = storage.GetCompareItem(targetItem);

                window.ShowToolTip(targetItem, compareItem);
                window.UpdatePosition(worldRect);

                // Remembered so OnInvalidated can detect a different item object by reference.
                _currentItem = targetItem;

                return;
            }

            // The generator path leaves _currentItem unchanged, so later invalidations keep
            // comparing against the last real item.
            var generatorAsset = Slot.GetGenerator();
            if (generatorAsset != null)
            {
                window.ShowToolTip(generatorAsset);
                window.UpdatePosition(worldRect);
            }
        }
    

        public void OnPointerExit(PointerEventData eventData)
        {
            WindowManager.GetWindow<ItemTooltip>().HideToolTip();
            _isOver = false;
            _currentItem = null;
        }

        protected override void OnInvalidated()
        {
            // Only a change to a different object counts; changes inside the same item object do
            // not re-show the tooltip.
            if (_isOver && !ReferenceEquals(Slot.GetItem(), _currentItem))
            {
                ShowTooltip();
            }
        }

        public void OnDisable()
        {
            if (_isOver)
            {
                // The tooltip is hidden only when this slot was hovered, and only if the window
                // still exists.
                var window = WindowManager.GetWindow<ItemTooltip>(true);
                if (window)
                {
                    window.HideToolTip();
                }
                _isOver = false;
            }

            _currentItem = null;
        }
    }
