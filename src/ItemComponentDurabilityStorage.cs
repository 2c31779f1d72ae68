/*
 * Tracks an item's wear as a current value, a byte-sized maximum and a per-use loss speed, all
 * seeded in Awake from the item's ItemComponentHasDurability. The value and maximum travel in the
 * frequent network update, and the loss speed in the full one. During equip or gear setup the
 * component registers itself as the session's durability when the root item is the effective item.
 * On the server, TriggerWear drains the value and, at zero, plays a destruction effect and takes
 * one off the stack. Repair and RepairItem refill the value, and the getters feed the UI's color,
 * percentage and broken-icon overlay.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Name("Internal/Durability Storage"), Serializable]
public class ItemComponentDurabilityStorage : ItemComponentBase, IIconSlider
{
    [SFreq]
    public float DurabilityValue = 50f;
    [SFreq]
    public byte DurabilityMax = 50;
    [SFull]
    public float DurabilityLossSpeed = 0.1f;

    public ItemComponentDurabilityStorage() { }

    public override ItemComponentBase Clone()
    {
        ItemComponentDurabilityStorage clone = new ItemComponentDurabilityStorage();
        clone.DurabilityValue = this.DurabilityValue;
        clone.DurabilityMax = this.DurabilityMax;
        clone.DurabilityLossSpeed = this.DurabilityLossSpeed;
        return clone;
    }

    /// <summary>
    /// A null target logs an error and copies nothing; otherwise all three fields are assigned
    /// directly.
    /// </summary>
    public void CopyTo(ItemComponentDurabilityStorage target)
    {
        ItemComponentDurabilityStorage tg = target as ItemComponentDurabilityStorage;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentDurabilityStorage");
            return;
        }
        tg.DurabilityValue = this.DurabilityValue;
        tg.DurabilityMax = this.DurabilityMax;
        tg.DurabilityLossSpeed = this.DurabilityLossSpeed;
    }

    public override void Reset()
    {
        this.DurabilityValue = default(float);
        this.DurabilityMax = default(byte);
        this.DurabilityLossSpeed = default(float);
    }

    /// <summary>
    /// Frequent data is the float value followed by the byte maximum, and ReadFrequent must read
    /// them back in this same order.
    /// </summary>
    public override void WriteFrequent(BitStream stream)
    {
        stream.WriteSingle(DurabilityValue);
        stream.WriteByte(DurabilityMax);
    }

    public override void ReadFrequent(BitStream stream)
    {
        this.DurabilityValue = stream.ReadSingle();
        this.DurabilityMax = stream.ReadByte();
    }

    /// <summary>
    /// Only the loss speed goes in the full update, and ReadFull reads back exactly that one float.
    /// </summary>
    public override void WriteFull(BitStream stream)
    {
        stream.WriteSingle(DurabilityLossSpeed);
    }

    public override void ReadFull(BitStream stream)
    {
        this.DurabilityLossSpeed = stream.ReadSingle();
    }

    /// <summary>
    /// Requires ItemComponentHasDurability on the same item; without it an error is logged and the
    /// current field values stay as they were.
    /// </summary>
    public override void Awake(ItemObject item, bool firstCreation)
    {
        ItemComponentHasDurability compDurability = item.GetComponent<ItemComponentHasDurability>();
        if (compDurability == null)
        {
            Debug.LogError("ItemComponentDurabilityStorage requires ItemComponentHasDurability!");
            return;
        }
        // The lower bound of 0 keeps a negative default from starting the item below broken.
        this.DurabilityValue = Mathf.Clamp(compDurability.DefaultDurabilityValue, 0f, Mathf.Max(byte.MaxValue, compDurability.DefaultDurabilityMax));
        // The default maximum is cast to a byte, the type the frequent update sends.
        this.DurabilityMax = (byte)compDurability.DefaultDurabilityMax;
        this.DurabilityLossSpeed = compDurability.DurabilityLossSpeed;
    }

    public override void InitEquip(EquipSession session)
    {
        // When the effective item differs from the root item, nothing is registered here.
        if (session.RootItem != session.EffectiveItem)
            return;
        session.Durability = this;
    }

    public override void InitGear(GearSession session)
    {
        if (session.RootItem != session.EffectiveItem)
            return;
        session.Durability = this;
    }

    /// <summary>
    /// Runs only on the server and does nothing on an item that is already broken. Each call
    /// subtracts DurabilityLossSpeed times multiplier and clamps to 0..DurabilityMax; for example,
    /// value 50, speed 0.1 and multiplier 2 give 49.8.
    /// </summary>
    public void TriggerWear(ItemObject parent, float multiplier = 1f, Vector3? overridePosition = null, EMaterialType? overrideMaterial = null)
    {
        if (!uLink.Network.isServer)
            return;
        if (this.DurabilityValue <= 0f)
            return;
        this.DurabilityValue = Mathf.Clamp(this.DurabilityValue - this.DurabilityLossSpeed * multiplier, 0f, (float)this.DurabilityMax);
        // At zero, a destruction effect plays at overridePosition if one is given, else at the
        // container's position if there is a container. It uses overrideMaterial or Wood, and one
        // is then removed from the stack even when no effect played.
        if (this.DurabilityValue <= 0f)
        {
            if (overridePosition != null)
            {
                Singleton<EffectManagerServer>.Instance.DestructionServer(overridePosition.Value, overrideMaterial == null ? EMaterialType.Wood : overrideMaterial.Value);
            }
            else if (parent.GetContainer() != null)
            {
                Singleton<EffectManagerServer>.Instance.DestructionServer(parent.GetContainer().transform.position, overrideMaterial == null ? EMaterialType.Wood : overrideMaterial.Value);
            }
            parent.ReduceStackSize(1);
        }
        else
            Invalidate(parent, this.DurabilityValue <= 0f);
    }
    /// <summary>
    /// Repairs up to `amount` durability and returns the actual amount applied.
    /// </summary>
    public float Repair(ItemObject parent, float amount = float.MaxValue)
    {
        // The byte maximum converts to float for the subtraction. For example, max 50 and value 30
        // with the default amount apply 20 and end at 50, while an amount of 5 applies 5 and ends
        // at 35.
        float applied = Mathf.Min(DurabilityMax - DurabilityValue, amount);
        DurabilityValue += applied;
        DurabilityValue = Mathf.Clamp(DurabilityValue, 0, DurabilityMax);
        Invalidate(parent, false);
        return applied;
    }

    // Get the color for the item based on durability (green to red)
    public Color GetColor()
    {
        // Above half the bar is green, above 0.2 it is yellow, and otherwise red; 20 of 50 is 0.4,
        // so that is yellow.
        float percent = (DurabilityValue / DurabilityMax);
        if (percent > 0.5f)
        {
            return new Color32(115, 214, 71, 255);
        }
        else if (percent > 0.2f)
        {
            return Color.yellow;
        }
        return Color.red;
    }

    // Gets the percentage of durability left
    public float GetPercentage()
    {
        return (DurabilityValue / DurabilityMax);
    }

    // Is the item broken?
	public bool IsBroken()
    {
        return (DurabilityValue <= 0f);
    }

    public bool IconOverlayIsEnabled()
    {
        // The broken-icon overlay shows under the same condition IsBroken uses.
        return (DurabilityValue <= 0f);
    }

    public Sprite GetIconOverlayImage()
    {
        return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.BrokenItemSprite;
    }
    public override bool CanEquip()
    {
        return (DurabilityValue > 0f);
    }

    /// <summary>
    /// Unlike Repair, this sets the value straight to the maximum and also invalidates the parent's
    /// storage.
    /// </summary>
    public void RepairItem(ItemObject parent)
    {
        DurabilityValue = DurabilityMax;
        Invalidate(parent, true);
        parent.InvalidateStorage();
    }

    public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent)
    {
        // Returns null rather than an empty list, so this component adds no context menu entries.
        return null;
    }
}
