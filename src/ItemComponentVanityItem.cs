/*
 * Marks an item as a vanity item. The item holds no data of its own. Through IItemIconOverlay it
 * always asks for an icon overlay, and the sprite comes from the runtime asset manager's UI
 * reference list.
 */
using ParadoxNotion.Design;

[Name("Properties/Vanity Item")]
public class ItemComponentVanityItem : ItemComponentBase, IItemIconOverlay
{
	public override ItemComponentBase Clone()
	{
		return new ItemComponentVanityItem();
	}

	public void CopyTo(ItemComponentVanityItem target)
	{
		ItemComponentVanityItem itemComponentVanityItem = target as ItemComponentVanityItem;
		if (itemComponentVanityItem == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVanityItem");
		}
	}

	public override void Reset()
	{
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

	/// <summary>
	/// Returns true for any parent, so every item with this component shows the overlay.
	/// </summary>
	public bool IconOverlayIsEnabled(ItemObject parent)
	{
		return true;
	}

	public UnityEngine.Sprite GetIconOverlayImage()
	{
		return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.VanityItemSprite;
	}
}
