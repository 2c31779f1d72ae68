/*
 * Creates a ProxySlot from the UI builder's proxy slot prefab and passes its slot type and default
 * sprite on to it.
 */
using UnityEngine;

public class ProxySlotProxy : SlotProxy<ProxySlot>
{
    public Sprite DefaultSprite;
    public ESlotType SlotType;

    protected override GameObject GetDefaultPrefab()
    {
        HurtUIBuilder builder = GetUIBuilder();
        if (builder == null)
            return null;
        return builder.ProxySlot.Prefab;
    }

    protected override void Copy(ProxySlot slot)
    {
        Slot.SlotType = SlotType;
        slot.DefaultSprite = DefaultSprite;
    }
}
