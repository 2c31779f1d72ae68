/*
 * Adds mesh attachment groups to an entity wearing the item as gear, through the base class's Init
 * and Teardown. It does nothing while the gear session reports its visuals overridden. Both hooks
 * test the same condition, so teardown is skipped in exactly the cases init was skipped, as long
 * as the result does not change in between.
 */
using System;
using UnityEngine;
using uLink;

[Serializable]
public class ItemComponentGearMeshAttachments : ItemComponentMeshAttachmentsBase, IItemComponentComparable
{
    public ItemComponentGearMeshAttachments() { }

    /// <summary>
    /// Clone shares the group references in a new list, whereas CopyTo passes each group through
    /// TryClone into the target's cleared list.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentGearMeshAttachments clone = new ItemComponentGearMeshAttachments();
        clone.MeshAttachmentGroups.Clear();
        for (int i = 0; i < MeshAttachmentGroups.Count; i++)
        {
            clone.MeshAttachmentGroups.Add(MeshAttachmentGroups[i]);
        }
        clone.AddAsDefault = this.AddAsDefault;
        clone.DefaultType = this.DefaultType;
        return clone;
    }

    public void CopyTo(ItemComponentGearMeshAttachments target)
    {
        ItemComponentGearMeshAttachments tg = target as ItemComponentGearMeshAttachments;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentGearMeshAttachments");
            return;
        }
        tg.MeshAttachmentGroups.Clear();
        for (int i = 0; i < MeshAttachmentGroups.Count; i++)
        {
            tg.MeshAttachmentGroups.Add(MeshAttachmentGroups[i].TryClone());
        }
        tg.AddAsDefault = this.AddAsDefault;
        tg.DefaultType = this.DefaultType;
    }

    public override void Reset()
    {
        // The null check lets Reset run on an instance whose list was never created.
        if (MeshAttachmentGroups != null)
        MeshAttachmentGroups.Clear();
        this.AddAsDefault = default(bool);
        this.DefaultType = default(EDefaultMeshTypes);
    }

    /// <summary>
    /// The stream methods are empty, so the attachments are not networked by this component.
    /// </summary>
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

    public override void InitGear(GearSession session)
    {
        // With visuals overridden, no attachments are added; TeardownGear makes the same check
        // before removing them.
        if (session.VisualsOverridden()) return;
        Init(session);
    }

    public override void TeardownGear(GearSession session)
    {
        if (session.VisualsOverridden()) return;
        Teardown(session);
    }
}
