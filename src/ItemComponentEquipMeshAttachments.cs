/*
 * Adds mesh attachment groups to an equipping entity by routing InitEquip and TeardownEquip to the
 * base class's Init and Teardown. The groups, the AddAsDefault flag and DefaultType are
 * configuration only and are never written to the network streams.
 */
using System;
using UnityEngine;
using uLink;

[Serializable]
public class ItemComponentEquipMeshAttachments : ItemComponentMeshAttachmentsBase
{
    public ItemComponentEquipMeshAttachments() { }

    /// <summary>
    /// The clone gets its own list but holds the same group references, whereas CopyTo passes each
    /// group through TryClone.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentEquipMeshAttachments clone = new ItemComponentEquipMeshAttachments();
        clone.MeshAttachmentGroups.Clear();
        for (int i = 0; i < MeshAttachmentGroups.Count; i++)
        {
            clone.MeshAttachmentGroups.Add(MeshAttachmentGroups[i]);
        }
        clone.AddAsDefault = this.AddAsDefault;
        clone.DefaultType = this.DefaultType;
        return clone;
    }

    public void CopyTo(ItemComponentEquipMeshAttachments target)
    {
        ItemComponentEquipMeshAttachments tg = target as ItemComponentEquipMeshAttachments;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentEquipMeshAttachments");
            return;
        }
        // Clearing first makes the target's list match this one exactly instead of appending to
        // groups already there.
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
    /// The stream methods are empty, so nothing about the attachments is synchronized by this
    /// component.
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

    public override void InitEquip(EquipSession session) => Init(session);

    public override void TeardownEquip(EquipSession session) => Teardown(session);
}
