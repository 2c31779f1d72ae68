/*
 * Attaches a configured prefab to a bone of the equipping entity for as long as an item is
 * equipped. It does this by routing InitEquip and TeardownEquip to the base class's Init and
 * Teardown. The prefab, bone, offset and scale settings are configuration only; this component
 * writes nothing to the network streams.
 */
using System;
using UnityEngine;
using uLink;

[Serializable]
public class ItemComponentEquipAttachPrefab : ItemComponentAttachPrefabBase
{
    public ItemComponentEquipAttachPrefab()
    {
    }

    /// <summary>
    /// Clone gives the copy the same Prefab and TargetBone references, whereas CopyTo passes both
    /// through TryClone; offsets and scale are plain value copies in both.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentEquipAttachPrefab clone = new ItemComponentEquipAttachPrefab();
        clone.Prefab = this.Prefab;
        clone.TargetBone = this.TargetBone;
        clone.OffsetPosition = this.OffsetPosition;
        clone.OffsetRotation = this.OffsetRotation;
        clone.MultiplyScale = this.MultiplyScale;
        return clone;
    }

    public void CopyTo(ItemComponentEquipAttachPrefab target)
    {
        // A null target logs an error and leaves nothing changed.
        ItemComponentEquipAttachPrefab tg = target as ItemComponentEquipAttachPrefab;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentEquipAttachPrefab");
            return;
        }
        tg.Prefab = this.Prefab.TryClone();
        tg.TargetBone = this.TargetBone.TryClone();
        tg.OffsetPosition = this.OffsetPosition;
        tg.OffsetRotation = this.OffsetRotation;
        tg.MultiplyScale = this.MultiplyScale;
    }

    /// <summary>
    /// Reset leaves every setting at its default, including a zero MultiplyScale vector.
    /// </summary>
    public override void Reset()
    {
        this.Prefab = default(GameObject);
        this.TargetBone = default(BoneReference);
        this.OffsetPosition = default(Vector3);
        this.OffsetRotation = default(Vector3);
        this.MultiplyScale = default(Vector3);
    }

    /// <summary>
    /// All four stream methods are empty, so this component adds nothing to frequent or full
    /// network updates.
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
