/*
 * Shows the translated text from an item's tooltip-text component, and returns false so the panel
 * hides when the item has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipGenericTextPanel : TooltipPanelBase
{
	public Text Label;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.GenericText;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		ItemComponentToolTipText tooltipText = instance.GetComponent<ItemComponentToolTipText>(false);
		if (tooltipText == null) return false;
		
		Label.text = LocalizationUtilities.TryTranslation(tooltipText.TextKey);
		return true;
	}
}
