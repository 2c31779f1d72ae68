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
		ItemComponentItemPose obj = target as ItemComponentItemPose;
		if (obj == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentItemPose");
		}
		else
		{
			obj.RootPose = RootPose.TryClone<ItemPose>();
			obj.FilterByContext = FilterByContext;
			obj.Context = Context;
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
	/// A pose override on any nested item wins over RootPose; the first nested item with data for
	/// the aspect is used.
	/// </summary>
	public ItemPoseData GetPose(Coord aspect, IItemComponentObject parent)
	{
		ItemComponentItemStorage component = parent.GetComponent<ItemComponentItemStorage>();
		if (component != null)
		{
			// Blueprints delegate to their first nested slot, which must therefore exist.
			if (parent.IsBlueprint())
			{
				return GetPose(aspect, component.NestedItems[0]);
			}
			for (int i = 0; i < component.NestedItems.Length; i++)
			{
				ItemObject itemObject = component.NestedItems[i];
				if (itemObject != null)
				{
					ItemComponentParentPoseOverride component2 = itemObject.GetComponent<ItemComponentParentPoseOverride>();
					if (component2 != null)
					{
						ItemPoseData dataForAspect = component2.ItemPose.GetDataForAspect(aspect);
						if (dataForAspect != null)
						{
							return dataForAspect;
						}
					}
				}
			}
		}
		// Null when neither an override nor a root pose gives data for the aspect.
		if (RootPose == null)
		{
			return null;
		}
		return RootPose.GetDataForAspect(aspect);
	}
}
