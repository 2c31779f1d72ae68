/*
 * Holds the fixed durability tuning of an item type: the starting value, the cap, the loss speed
 * and three repair factors. On construction it adds an ItemComponentDurabilityStorage when the
 * item lacks one, so per-item durability has somewhere to live. Clone and CopyTo copy all six
 * values field by field. The stream methods are empty, so these values are not sent by this
 * component, and the tooltip always reports the durability panel.
 */
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[Name("Properties/Durability"), AOTRequireComponent(typeof(ItemComponentDurabilityStorage))]
public class ItemComponentHasDurability : ItemComponentBase
{
    public float DefaultDurabilityValue = 50f;
    [TOD_Max(255f)]
    public int DefaultDurabilityMax = 50;

    public float DurabilityLossSpeed = 0.1f;

    [TOD_Min(0f)]
    public float RepairCoefficient = 1f;
    [TOD_Min(0f)]
    public float RepairEfficiency = 0.25f;
    [TOD_Min(0f)]
    public float RepairTimeCoefficient = 1f;

    public ItemComponentHasDurability()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentHasDurability clone = new ItemComponentHasDurability();
        clone.DefaultDurabilityValue = DefaultDurabilityValue;
        clone.DefaultDurabilityMax = DefaultDurabilityMax;
        clone.DurabilityLossSpeed = DurabilityLossSpeed;
        clone.RepairCoefficient = RepairCoefficient;
        clone.RepairEfficiency = RepairEfficiency;
        clone.RepairTimeCoefficient = RepairTimeCoefficient;
        return clone;
    }

    public void CopyTo(ItemComponentHasDurability target)
    {
        var derived = target as ItemComponentHasDurability;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentHasDurability");
            return;
        }

        derived.DefaultDurabilityValue = DefaultDurabilityValue;
        derived.DefaultDurabilityMax = DefaultDurabilityMax;
        derived.DurabilityLossSpeed = DurabilityLossSpeed;
        derived.RepairCoefficient = RepairCoefficient;
        derived.RepairEfficiency = RepairEfficiency;
        derived.RepairTimeCoefficient = RepairTimeCoefficient;
    }

    public override void ConstructRequiredComponents(ItemObject item)
    {
        // Returning early when a storage exists means running construction twice still leaves
        // exactly one storage.
        var comp = item.GetComponent<ItemComponentDurabilityStorage>(false);
        if (comp != null)
            return;

        var toAdd = new ItemComponentDurabilityStorage();
        toAdd.Reset();
        item.AddUniqueComponent(toAdd);
    }

    /// <summary>
    /// Reset zeroes every value instead of restoring the initializers. A reset component therefore
    /// has DefaultDurabilityValue 0, DefaultDurabilityMax 0 and DurabilityLossSpeed 0, not 50, 50
    /// and 0.1.
    /// </summary>
    public override void Reset()
    {
        DefaultDurabilityValue = 0f;
        DefaultDurabilityMax = 0;
        DurabilityLossSpeed = 0f;
        RepairCoefficient = 0f;
        RepairEfficiency = 0f;
        RepairTimeCoefficient = 0f;
    }

    public override void WriteFrequent(BitStream stream)
    {
    }

    public override void ReadFrequent(BitStream stream)
    {
    }

    public override void WriteFull(BitStream stream)
    {
    }

    public override void ReadFull(BitStream stream)
    {
    }

    public override EToolTipPanel? GetTooltipPanel()
    {
        // Never null, so every item carrying this component gets the durability panel.
        return new EToolTipPanel?(EToolTipPanel.ItemDurability);
    }
}
