/*
 * Waits DisplayTime seconds after the pointer enters an empty, non-clothes slot and then invokes
 * ShowTooltip. Leaving the slot cancels the pending call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq; using UnityEngine.UI; using System.Collections.Generic;

[SDKScript]
public class ItemSlotTipHelper : ItemSlotComponent, IPointerEnterHandler, IPointerExitHandler
    {
        public float DisplayTime = 1f;

        protected override void OnInvalidated()
        {
            
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!Slot.IsEmpty() || Slot.GetSlotType() == ESlotType.Clothes) return;

            // Cancelling first means re-entering restarts the delay instead of queuing a second
            // call.
            CancelInvoke();
            // Invoke finds the method by this name, so renaming ShowTooltip requires changing the
            // string.
            Invoke("ShowTooltip", DisplayTime);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CancelInvoke();
        }

        private void ShowTooltip()
        {
            
        }
    }
