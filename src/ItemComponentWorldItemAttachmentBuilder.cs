/*
 * Holds the settings for an item's hand-held world model, which are a prefab override, a pose, a
 * scale and a mass, and copies them between component instances. Clone hands the new component the
 * same prefab and pose references, while CopyTo passes both through TryClone first. All four
 * network overrides are empty, so none of these settings travel over the stream.
 */
using ParadoxNotion.Design;
using UnityEngine;

/// <summary>
/// This component builds display models to attach to the players hands on equip
/// </summary>
[Name("Item Display/World Item Builder")]
public class ItemComponentWorldItemAttachmentBuilder : ItemComponentBase, IItemAppearanceModifyingComponent
{
	public GameObject WorldItemPrefabOverride;
	[HideInInspector]
	public ItemPose ItemPose;

	public float ScaleMultiplier=1;
	public float Mass = 10;

	public override ItemComponentBase Clone()
	{
		ItemComponentWorldItemAttachmentBuilder comp=new ItemComponentWorldItemAttachmentBuilder();
		comp.ScaleMultiplier=ScaleMultiplier;
		comp.Mass = Mass;
		comp.WorldItemPrefabOverride = WorldItemPrefabOverride;
		comp.ItemPose = ItemPose;
		return comp;
	}


	/// <summary>
	/// The target is typed exactly, so the null branch fires only when the caller passes null.
	/// </summary>
	public void CopyTo(ItemComponentWorldItemAttachmentBuilder target)
	{
		var comp=target;
		if(comp==null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentWorldItemAttachmentBuilder");
			return;
		}
		comp.ScaleMultiplier=ScaleMultiplier;
		comp.Mass = Mass;
		comp.WorldItemPrefabOverride = WorldItemPrefabOverride.TryClone();
		comp.ItemPose = ItemPose.TryClone();
	}
	

	public override void Reset()
	{
		// Scale and mass go to zero here, not back to the field defaults of 1 and 10.
		ScaleMultiplier = 0;
		Mass = 0;
		WorldItemPrefabOverride = null;
		ItemPose = null;
	}

	#region Network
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
	#endregion
}
