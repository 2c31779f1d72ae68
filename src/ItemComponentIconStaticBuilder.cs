/*
 * Marked obsolete. It holds display attachments, icon effects, a fallback texture and an item
 * pose. Apart from copying and resetting, its only behaviour is a warning logged each time an item
 * carrying it is equipped. Clone copies both lists entry by entry with shared references. CopyTo
 * clears the target's lists, passes each attachment, the fallback and the pose through TryClone,
 * and keeps the effects as shared references. The stream methods transfer nothing.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using ParadoxNotion.Design;
using System;


[Name("Obsolete/Static Builder"), Obsolete]
public class ItemComponentIconStaticBuilder : ItemComponentBase
{
    [AllowDerived]
    public List<ItemDisplayData> Attachments = new List<ItemDisplayData>();
    [SDKForceInclude]
    [ForceObjectField]
    public List<IIconEffect> Effects = new List<IIconEffect>();
    public Texture Fallback;
    public ItemPose ItemPose;

    public ItemComponentIconStaticBuilder()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentIconStaticBuilder clone = new ItemComponentIconStaticBuilder();
        clone.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            clone.Effects.Add(Effects[i]);
        }
        // Each list is cleared before it is refilled so the clone mirrors this instance, with
        // entries in the same order.
        clone.Attachments.Clear();
        for (int i = 0; i < Attachments.Count; i++)
        {
            clone.Attachments.Add(Attachments[i]);
        }
        clone.Fallback = this.Fallback;
        clone.ItemPose = this.ItemPose;
        return clone;
    }

    public void CopyTo(ItemComponentIconStaticBuilder target)
    {
        var derived = target as ItemComponentIconStaticBuilder;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentIconStaticBuilder");
            return;
        }

        derived.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            derived.Effects.Add(Effects[i]);
        }
        derived.Attachments.Clear();
        for (int i = 0; i < Attachments.Count; i++)
        {
            derived.Attachments.Add(Attachments[i].TryClone());
        }
        derived.Fallback = this.Fallback.TryClone();
        derived.ItemPose = this.ItemPose.TryClone();
    }

    public override void Reset()
    {
        // The two lists are null-checked separately because either one may have been assigned
        // null.
        if (Effects != null)
            Effects.Clear();
        if (Attachments != null)
            Attachments.Clear();
        Fallback = null;
        ItemPose = null;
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

    public override void InitEquip(EquipSession session)
    {
        // Logs on every equip and does no other setup for the equipped item.
        Debug.LogWarning("This component is obsolete!");
    }
}
