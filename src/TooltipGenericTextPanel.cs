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
		ItemComponentToolTipText text = instance.GetComponent<ItemComponentToolTipText>(false);
		if (text == null) return false;
		
		Label.text = LocalizationUtilities.TryTranslation(text.TextKey);
		return true;
	}
}
