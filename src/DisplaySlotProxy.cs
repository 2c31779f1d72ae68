/*
 * Gives SlotProxy the UI builder's display-slot prefab, or null without a builder, and copies the
 * slot type, tooltip and hide-when-empty settings across.
 */
using UnityEngine;

public class DisplaySlotProxy : SlotProxy<DisplaySlot>
{
    public bool DisableWhenEmpty;
    public ESlotType SlotType;

    protected override GameObject GetDefaultPrefab()
    {
        var uiBuilder = GetUIBuilder();
        if (uiBuilder == null)
        {
            return null;
        }

        return uiBuilder.DisplaySlot.Prefab;
    }

    protected override void Copy(DisplaySlot slot)
    {
        Slot.SlotType = SlotType;
        slot.DisableTooltips = DisableTooltips;
        slot.DisableWhenEmpty = DisableWhenEmpty;
    }
}
