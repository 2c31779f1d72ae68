/*
 * Lets an item act as a mask that is applied to other items by dragging. It holds a preview mask
 * and a list of masks, each aimed at one mask type. CanApplyToItem checks the target's
 * ItemComponentMaskableType and offers a drag icon when some listed mask has that type.
 * ApplyToItem writes the first matching mask into the target's ItemComponentMaskStorage,
 * invalidates it, and on the server takes one from the parent stack. Awake puts the preview mask
 * on the item itself when the types match.
 */
using System.Collections.Generic;
using UnityEngine;


public class ItemComponentItemMask : ItemComponentBase, IItemDragActionableSource, IItemDragActionable
{
    public MeshAttachmentMask Preview;
    public List<MeshAttachmentMask> Masks = new List<MeshAttachmentMask>();

    public ItemComponentItemMask()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentItemMask clone = new ItemComponentItemMask();
        // Cleared before filling so the clone holds exactly this instance's masks, in order, as
        // shared references.
        clone.Masks.Clear();
        for(int i = 0; i < Masks.Count; i++)
        {
            clone.Masks.Add(Masks[i]);
        }

        clone.Preview = this.Preview;

        return clone;
    }

    public void CopyTo(ItemComponentItemMask target)
    {
        var derived = target as ItemComponentItemMask;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentItemMask");
            return;
        }

        derived.Masks.Clear();
        for (int i = 0; i < Masks.Count; i++)
        {
            derived.Masks.Add(Masks[i].TryClone());
        }

        derived.Preview = this.Preview.TryClone();
    }

    public override void Reset()
    {
        if (Masks != null)
            Masks.Clear();

        Preview = null;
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

    public override void Awake(ItemObject item, bool firstCreation)
    {
        // Each check below ends Awake silently. The preview is applied only when the item has a
        // maskable type equal to the preview's target type and also has a mask storage.
        // firstCreation is not consulted.
        if (Preview == null)
            return;

        ItemComponentMaskableType maskableComp = item.GetComponent<ItemComponentMaskableType>(false);
        if (maskableComp == null)
            return;

        KeyObject maskTarget = maskableComp.MaskType;
        if (Preview.TargetType != maskTarget)
            return;

        ItemComponentMaskStorage storage = item.GetComponent<ItemComponentMaskStorage>(false);
        if (storage == null)
            return;

        storage.Mask = Preview;
        // Invalidate is called after the mask is assigned, so the storage acts on the new value.
        storage.Invalidate(item, false);
    }

    public bool ShouldExecuteOnServer()
    {
        return true;
    }

    public bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon)
    {
        var maskableType = target.GetComponent<ItemComponentMaskableType>(false);
        // A missing maskable type, or one that blocks drag assignment, rejects the drop and gives
        // no icon.
        if (maskableType == null || maskableType.BlockDragAssignment)
        {
            icon = null;
            return false;
        }

        // Stops at the first mask whose target type matches. For example, with masks for types A
        // and B and a target of type B, the check succeeds on the second entry.
        for (int i = 0; i < Masks.Count; i++)
        {
            if (Masks[i].TargetType == maskableType.MaskType)
            {
                icon = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.ItemModifierDragSprite;
                return true;
            }
        }

        icon = null;
        return false;
    }

    public void ApplyToItem(ItemObject target, ItemObject parent)
    {
        var maskStorage = target.GetComponent<ItemComponentMaskStorage>(false);
        var maskableType = target.GetComponent<ItemComponentMaskableType>(false);
        if (maskStorage == null || maskableType == null)
            return;

        // Uses the same first-match rule as CanApplyToItem. If nothing matches, mask stays null
        // and the target's mask is cleared.
        var maskType = maskableType.MaskType;
        MeshAttachmentMask mask = null;
        for(int i = 0; i < Masks.Count; i++)
        {
            if (Masks[i].TargetType == maskType)
            {
                mask = Masks[i];
                break;
            }
        }

        maskStorage.Mask = mask;
        maskStorage.Invalidate(target, false);

        // Only the server reduces the parent stack, by one per application. Clients still set the
        // mask but do not consume the item.
        if (uLink.Network.isServer)
            parent.ReduceStackSize(1);
    }

    public override EToolTipPanel? GetTooltipPanel()
    {
        return new EToolTipPanel?(EToolTipPanel.ApplyMask);
    }
}
