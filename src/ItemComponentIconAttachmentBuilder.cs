/*
 * Supplies the icon effects drawn on an item's icon, together with a fallback texture and an item
 * pose. GetEffects appends the configured effects to a caller's buffer in list order. Clone
 * refills its own list with the same effect references. CopyTo clears the target list, copies the
 * effects by reference and passes Fallback and ItemPose through TryClone. Nothing is written or
 * read through the stream methods.
 */
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;


[Name("Item Display/Icon Builder")]
public class ItemComponentIconAttachmentBuilder : ItemComponentBase, IItemComponentIconEffectProvider
{
    [Header("Icon Effects")]
    [ForceObjectField][SDKForceInclude]
    public List<IIconEffect> Effects = new List<IIconEffect>();
    public Texture Fallback;
    [HideInInspector]
    public ItemPose ItemPose;

    public ItemComponentIconAttachmentBuilder()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentIconAttachmentBuilder clone = new ItemComponentIconAttachmentBuilder();
        // Cleared before filling so the new list holds only this component's effects, in the same
        // order.
        clone.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            clone.Effects.Add(Effects[i]);
        }
        clone.Fallback = this.Fallback;
        clone.ItemPose = this.ItemPose;
        return clone;
    }

    public void CopyTo(ItemComponentIconAttachmentBuilder target)
    {
        var derived = target as ItemComponentIconAttachmentBuilder;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentIconAttachmentBuilder");
            return;
        }

        derived.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            derived.Effects.Add(Effects[i]);
        }
        derived.Fallback = this.Fallback.TryClone();
        derived.ItemPose = this.ItemPose.TryClone();
    }

    public override void Reset()
    {
        // Effects may have been assigned null, so the list is cleared only when it is present.
        if (Effects != null)
            Effects.Clear();
        Fallback = null;
        ItemPose = null;
    }

    public override void WriteFrequent(uLink.BitStream stream)
    {
    }

    public override void ReadFrequent(uLink.BitStream stream)
    {
    }

    public override void WriteFull(uLink.BitStream stream)
    {
    }

    public override void ReadFull(uLink.BitStream stream)
    {
    }

    public void GetEffects(List<IIconEffect> buffer)
    {
        // Appends without clearing, so effects that other providers already placed in the buffer
        // stay ahead of these.
        buffer.AddRange(Effects);
    }
}
