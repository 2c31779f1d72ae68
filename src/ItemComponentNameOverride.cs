/*
 * Supplies an item's display name from a localization key set at runtime. The key is sent in the
 * frequent network stream.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

public class ItemComponentNameOverride : ItemComponentBase, IItemComponentNameProvider
{
	[SFreq]
	[LocalizationKey]
	public string NameKey;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentNameOverride
		{
			NameKey = NameKey
		};
	}

	public void CopyTo(ItemComponentNameOverride target)
	{
		ItemComponentNameOverride copyTarget = target as ItemComponentNameOverride;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentNameOverride");
		}
		else
		{
			copyTarget.NameKey = NameKey.TryClone<string>();
		}
	}

	public override void Reset()
	{
		NameKey = null;
	}

	public override void WriteFrequent(BitStream stream)
	{
		// The key is written even when null, and ReadFrequent restores it in the same order.
		stream.WriteString(NameKey);
	}

	public override void ReadFrequent(BitStream stream)
	{
		NameKey = stream.ReadString();
	}

	public override void WriteFull(BitStream stream)
	{
	}

	public override void ReadFull(BitStream stream)
	{
	}

	/// <summary>
	/// Ignores the item argument, so every item gets the same stored key.
	/// </summary>
	public string GetNameKey(IItemComponentObject item)
	{
		return NameKey;
	}
}
