/*
 * Holds an ItemPose reference and nothing else, with no runtime hooks and no network data. Clone
 * shares the same pose object, CopyTo gives the target the result of TryClone on it, and Reset
 * clears it to null.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Icons/Parent Pose Override")]
public class ItemComponentParentPoseOverride : ItemComponentBase
{
    [ForceObjectField]
    public ItemPose ItemPose;

    public ItemComponentParentPoseOverride()
    {

    }

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentParentPoseOverride();
        item.ItemPose = this.ItemPose;
        return item;
    }

    public void CopyTo(ItemComponentParentPoseOverride target)
    {
        var mathcingTarget = target as ItemComponentParentPoseOverride;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentParentPoseOverride");
            return;
        }
        // Unlike Clone, the target gets the result of TryClone rather than the shared reference;
        // this throws if ItemPose is null.
        mathcingTarget.ItemPose = this.ItemPose.TryClone();
    }

    public override void Reset()
    {
        this.ItemPose = null;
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
}
