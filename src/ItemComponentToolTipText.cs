/// <summary>
/// Holds one localization key for an item's tooltip and asks the UI for the generic text panel to
/// show it. Clone, CopyTo and Reset only move or clear that key, and the empty network methods mean
/// the key is never sent: it comes from the item's data on each side.
/// </summary>
public class ItemComponentToolTipText : ItemComponentBase
{
	[LocalizationKey]
	public string TextKey;

	public override ItemComponentBase Clone()
	{
		ItemComponentToolTipText clone = new ItemComponentToolTipText();
		clone.TextKey = TextKey;
		return clone;
	}

	public void CopyTo(ItemComponentToolTipText target)
	{
		ItemComponentToolTipText itemComponentToolTipText = target as ItemComponentToolTipText;
		if (itemComponentToolTipText == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentToolTipText");
		}
		else
		{
			itemComponentToolTipText.TextKey = TextKey.TryClone();
		}
	}

	public override void Reset()
	{
		TextKey = null;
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

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.GenericText;
	}
}
