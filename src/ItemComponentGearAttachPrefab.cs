/*
 * Attaches a configured prefab to a bone of an entity while an item is worn as gear. It routes
 * InitGear and TeardownGear to the base class's Init and Teardown, so it is driven by a
 * GearSession rather than an equip session. Its settings are configuration only and are not
 * written to the network streams.
 */
using System;
using UnityEngine;
using uLink;

[Serializable]
public class ItemComponentGearAttachPrefab : ItemComponentAttachPrefabBase
{
    public ItemComponentGearAttachPrefab() { }

    /// <summary>
    /// Clone shares the Prefab and TargetBone references, whereas CopyTo passes both through
    /// TryClone; offsets and scale are value copies.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentGearAttachPrefab clone = new ItemComponentGearAttachPrefab();
        clone.Prefab = this.Prefab;
        clone.TargetBone = this.TargetBone;
        clone.OffsetPosition = this.OffsetPosition;
        clone.OffsetRotation = this.OffsetRotation;
        clone.MultiplyScale = this.MultiplyScale;
        return clone;
    }

    public void CopyTo(ItemComponentGearAttachPrefab target)
    {
        ItemComponentGearAttachPrefab tg = target as ItemComponentGearAttachPrefab;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentGearAttachPrefab");
            return;
        }
        tg.Prefab = this.Prefab.TryClone();
        tg.TargetBone = this.TargetBone.TryClone();
        tg.OffsetPosition = this.OffsetPosition;
        tg.OffsetRotation = this.OffsetRotation;
        tg.MultiplyScale = this.MultiplyScale;
    }

    /// <summary>
    /// Reset returns every setting to its default, including a zero MultiplyScale.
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
    /// The stream methods are empty, so nothing here is synchronized.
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

    public override void InitGear(GearSession session) => Init(session);

    public override void TeardownGear(GearSession session) => Teardown(session);
}
