/*
 * Writes an item's range into a translated weapon-range format and uppercases the result. Items
 * that do not provide a range log an error and return false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TooltipRangePanel : TooltipPanelBase
{
    public Text RangeText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Range;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        ITooltipRangeProvider tooltipRangeProvider = instance as ITooltipRangeProvider;
        if (tooltipRangeProvider == null)
        {
            Debug.LogError("Attempting to use Explosive tooltip with non ExplosiveItem", this);
            return false;
        }
        string arg = LocalizationUtilities.TryTranslation("UI/Tooltips/Generic Weapon Range");
        // The range value fills argument 0 of the format, and uppercasing applies to the
        // translated text as well.
        this.RangeText.text = string.Format(arg, tooltipRangeProvider.GetRange()).ToUpper();
        return true;
    }
}
