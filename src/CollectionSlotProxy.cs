/*
 * Gives SlotProxy the UI builder's collection-slot prefab, or null without a builder, and passes
 * DisableTooltips on to the created slot.
 */
using UnityEngine;

public class CollectionSlotProxy : SlotProxy<CollectionSlot>
{
    protected override GameObject GetDefaultPrefab()
    {
        var uiBuilder = GetUIBuilder();
        if (uiBuilder == null)
        {
            return null;
        }

        return uiBuilder.CollectionSlot.Prefab;
    }

    protected override void Copy(CollectionSlot slot)
    {
        slot.DisableTooltips = DisableTooltips;
    }
}
