/*
 * Declares a coolant stats panel whose SetData returns false for every item, so its text is never
 * filled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipCoolantMainPanel : TooltipPanelBase
{
	public Text CoolantStats;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Coolant;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		return false;
	}
}
