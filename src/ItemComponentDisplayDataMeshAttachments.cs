/*
 * Holds a list of mesh attachment config groups for an item's display, optionally limited to one
 * pose context. Clone puts the same group references into a new list, while CopyTo passes each
 * group through TryClone. Reset empties the list and returns the context to WorldItem, and no
 * stream data is written or read.
 */
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;

[Name("Item Display/Mesh Attachments")]
public class ItemComponentDisplayDataMeshAttachments : ItemComponentBase
{
	public List<MeshAttachmentConfigGroup> MeshAttachmentGroups = new List<MeshAttachmentConfigGroup>();

	public bool FilterByContext;

	/// <summary>
	/// Shown in the inspector only while FilterByContext is true.
	/// </summary>
	[ShowIf("FilterByContext", true)]
	public EPoseContext Context;

	public override ItemComponentBase Clone()
	{
		ItemComponentDisplayDataMeshAttachments clone = new ItemComponentDisplayDataMeshAttachments();
		clone.MeshAttachmentGroups.Clear();
		for (int i = 0; i < this.MeshAttachmentGroups.Count; i++)
		{
			clone.MeshAttachmentGroups.Add(this.MeshAttachmentGroups[i]);
		}
		clone.FilterByContext = this.FilterByContext;
		clone.Context = this.Context;
		return clone;
	}

	public void CopyTo(ItemComponentDisplayDataMeshAttachments target)
	{
		ItemComponentDisplayDataMeshAttachments typedTarget = target as ItemComponentDisplayDataMeshAttachments;
		if (typedTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentDisplayDataMeshAttachments");
			return;
		}
		// The target list is cleared first, so its old groups are dropped rather than merged.
		typedTarget.MeshAttachmentGroups.Clear();
		for (int i = 0; i < this.MeshAttachmentGroups.Count; i++)
		{
			typedTarget.MeshAttachmentGroups.Add(this.MeshAttachmentGroups[i].TryClone<MeshAttachmentConfigGroup>());
		}
		typedTarget.FilterByContext = this.FilterByContext;
		typedTarget.Context = this.Context;
	}

	/// <summary>
	/// The list is cleared in place, not replaced, and the null check covers an unset list.
	/// </summary>
	public override void Reset()
	{
		if (this.MeshAttachmentGroups != null)
		{
			this.MeshAttachmentGroups.Clear();
		}
		this.FilterByContext = false;
		this.Context = EPoseContext.WorldItem;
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
}
