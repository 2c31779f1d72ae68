/*
 * Hands the item to the icon sprite widget and always reports the panel as shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipIcon : TooltipPanelBase
{
	public ExplicitItemSprite ItemIcon;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Icon;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		ItemIcon.SetItem(instance);
		return true;
	}
}
