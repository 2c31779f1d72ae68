/*
 * Shows an item's current and maximum durability through a localized format, coloured by how
 * damaged the item is. Items without a durability component hide the panel, and blueprint items
 * may show it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDurability : TooltipPanelBase
{
	public Color[] DamagedAmountColors;
	public string[] DamagedAmountStrings;
	public Text DamagedAmountText;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.ItemDurability;
	}

	public override bool CanTargetBlueprintItem()
	{
		return true;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		ItemComponentDurabilityStorage durability = instance.GetComponent<ItemComponentDurabilityStorage>(false);
		if (durability == null) return false;

		// The damaged fraction scales to a colour index that is clamped to the array. With 4
		// colours, a fully damaged item gives 4, which clamps to 3, while an undamaged one gives
		// 0.
		float damaged = 1f - durability.DurabilityValue / durability.DurabilityMax;
		int statesCount = DamagedAmountColors.Length;
		int state = Mathf.Clamp((int)(statesCount * damaged), 0, DamagedAmountColors.Length - 1);
		DamagedAmountText.color = DamagedAmountColors[state];
		string durabilityFormat = LocalizationUtilities.TryTranslation("UI/Tooltips/Durability");
		// The current value is rounded for display and the maximum is shown as stored.
		DamagedAmountText.text = string.Format(durabilityFormat, Mathf.Round(durability.DurabilityValue), durability.DurabilityMax);
		return true;
	}


}
