/*
 * Keeps the older static display settings (prefab override, pose, pose aspect target, scale and a
 * list of display data) and copies them between instances, but builds nothing itself. On equip it
 * only logs a warning. Clone and CopyTo both rebuild the target's DisplayData list rather than
 * sharing it. Clone adds the same entry references, while CopyTo runs each entry through TryClone.
 * The network methods are empty, so this component adds nothing to the stream.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

/// <summary>
/// Deprecated - This component has been replaced by ItemComponentWorldItemAttachmentBuilder which includes mass and world item prefab overrides
/// </summary>
[Name("Obsolete/Static Builder")]
[Obsolete]
public class ItemComponentWorldItemStaticBuilder : ItemComponentBase
{
	public GameObject WorldItemPrefabOverride;
	public ItemPose ItemPose;
	public Coord PoseAspectTarget;
	public float ScaleMultiplier=1;

	[AllowDerived]
	public List<ItemDisplayData> DisplayData=new List<ItemDisplayData>();

	public override ItemComponentBase Clone()
	{
		ItemComponentWorldItemStaticBuilder comp=new ItemComponentWorldItemStaticBuilder();
		comp.WorldItemPrefabOverride = WorldItemPrefabOverride;
		comp.ScaleMultiplier=ScaleMultiplier;
		comp.DisplayData.Clear();
		for(int i=0;i<DisplayData.Count;i++)
			comp.DisplayData.Add(DisplayData[i]);
		comp.ItemPose = ItemPose;
		comp.PoseAspectTarget = PoseAspectTarget;
		return comp;
	}


	public void CopyTo(ItemComponentWorldItemStaticBuilder target)
	{
		var comp=target;
		if(comp==null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentWorldItemStaticBuilder");
			return;
		}
		comp.WorldItemPrefabOverride = WorldItemPrefabOverride.TryClone();
		comp.ScaleMultiplier=ScaleMultiplier;
		// The target list is cleared first so entries from an earlier copy don't pile up ahead of
		// the new ones.
		comp.DisplayData.Clear();
		for(int i=0;i<DisplayData.Count;i++)
			comp.DisplayData.Add(DisplayData[i].TryClone());
		comp.ItemPose = ItemPose.TryClone();
		comp.PoseAspectTarget = PoseAspectTarget;
	}
	

	public override void Reset()
	{
		WorldItemPrefabOverride = null;
		ScaleMultiplier = 0;
		// The list is null-checked because serialized or pooled instances may arrive without one.
		if(DisplayData!=null)
			DisplayData.Clear();
		ItemPose = null;
		// A fresh Coord stands in as the cleared pose target, since a Coord field is reset by
		// assignment rather than by null.
		PoseAspectTarget = new Coord();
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

	/// <summary>
	/// Only warns, so equipping an item that still carries this component shows no model through
	/// it.
	/// </summary>
	public override void InitEquip(EquipSession session)
	{
		Debug.LogWarning("This component is obsolete!");
	}
}
