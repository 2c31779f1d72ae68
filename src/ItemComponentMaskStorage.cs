/*
 * Stores the mesh attachment mask applied to an item and syncs it over the network by database
 * GUID rather than as the object itself.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Internal/MaskStorage")]
public class ItemComponentMaskStorage : ItemComponentBase, IItemAppearanceModifyingComponent
{
	/// <summary>
	/// Sent in the frequent stream through WriteFrequent and ReadFrequent.
	/// </summary>
	[SFreq]
	public MeshAttachmentMask Mask;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentMaskStorage
		{
			Mask = Mask
		};
	}

	public void CopyTo(ItemComponentMaskStorage target)
	{
		ItemComponentMaskStorage copyTarget = target as ItemComponentMaskStorage;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentMaskStorage");
		}
		else
		{
			copyTarget.Mask = Mask.TryClone<MeshAttachmentMask>();
		}
	}

	public override void Reset()
	{
		Mask = null;
	}

	public override void WriteFrequent(BitStream stream)
	{
		// A null mask is written as an empty string.
		string s = ((Mask != null) ? Singleton<RuntimeHurtDB>.Instance.GetGuid(Mask) : string.Empty);
		stream.WriteString(s);
	}

	public override void ReadFrequent(BitStream stream)
	{
		string maskGuid = stream.ReadString();
		// An empty or null GUID reads back as no mask, so a null mask survives the round trip.
		Mask = ((!string.IsNullOrEmpty(maskGuid)) ? Singleton<RuntimeHurtDB>.Instance.GetObjectByGuid<MeshAttachmentMask>(maskGuid) : null);
	}

	public override void WriteFull(BitStream stream)
	{
	}

	public override void ReadFull(BitStream stream)
	{
	}
}
