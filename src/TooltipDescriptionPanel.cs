/*
 * Shows the item's translated description and reports the panel as usable only when that text is
 * non-empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDescriptionPanel : TooltipPanelBase
{
    public Text DescriptionText;

	public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.DescriptionPanel;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        DescriptionText.text = LocalizationUtilities.TryTranslation(instance.GetDescriptionKey());
        return !string.IsNullOrEmpty(DescriptionText.text);
    }
}
