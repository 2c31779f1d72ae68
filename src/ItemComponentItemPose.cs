/*
 * Picks the display pose for an item aspect. A nested item's parent-pose override takes precedence
 * over this component's own RootPose.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Item Display/Item Pose")]
public class ItemComponentItemPose : ItemComponentBase
{
	public ItemPose RootPose;

	public bool FilterByContext;

	[ShowIf("FilterByContext", true)]
	public EPoseContext Context;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentItemPose
		{
			RootPose = RootPose,
			FilterByContext = FilterByContext,
			Context = Context
		};
	}

	public void CopyTo(ItemComponentItemPose target)
	{
		ItemComponentItemPose copyTarget = target as ItemComponentItemPose;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentItemPose");
		}
		else
		{
			copyTarget.RootPose = RootPose.TryClone<ItemPose>();
			copyTarget.FilterByContext = FilterByContext;
			copyTarget.Context = Context;
		}
	}

	public override void Reset()
	{
		RootPose = null;
		FilterByContext = false;
		Context = EPoseContext.WorldItem;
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

	/// <summary>
	/// Returns null when neither a nested override nor RootPose has data for the aspect.
	/// </summary>
	public ItemPoseData GetPose(Coord aspect, IItemComponentObject parent)
	{
		ItemComponentItemStorage itemStorage = parent.GetComponent<ItemComponentItemStorage>();
		if (itemStorage != null)
		{
			// A blueprint takes its pose from its first nested item through a recursive call,
			// skipping the override scan.
			if (parent.IsBlueprint())
			{
				return GetPose(aspect, itemStorage.NestedItems[0]);
			}
			// Nested slots are checked in index order, and the first override that has data for
			// this aspect wins. Empty slots and overrides without data for the aspect are skipped.
			for (int i = 0; i < itemStorage.NestedItems.Length; i++)
			{
				ItemObject nestedItem = itemStorage.NestedItems[i];
				if (nestedItem != null)
				{
					ItemComponentParentPoseOverride poseOverride = nestedItem.GetComponent<ItemComponentParentPoseOverride>();
					if (poseOverride != null)
					{
						ItemPoseData dataForAspect = poseOverride.ItemPose.GetDataForAspect(aspect);
						if (dataForAspect != null)
						{
							return dataForAspect;
						}
					}
				}
			}
		}
		// Fallback when there is no storage or no nested override matched.
		if (RootPose == null)
		{
			return null;
		}
		return RootPose.GetDataForAspect(aspect);
	}
}
