/*
 * Creates ItemSlot instances from the UI builder's item slot prefab and copies this proxy's
 * tooltip flag and slot number onto them.
 */
using UnityEngine;
using System.Linq;

public class ItemSlotProxy : SlotProxy<ItemSlot>
    {
        public int SlotNumber;

        protected override GameObject GetDefaultPrefab()
        {
            var uiManager = GetUIBuilder();
            // Returns null when no UI builder is available.
            return uiManager == null ? null : uiManager.ItemSlot.Prefab;
        }

        protected override void Copy(ItemSlot slot)
        {
            slot.DisableTooltips = DisableTooltips;
            slot.SlotNumber = SlotNumber;
        }
    }
