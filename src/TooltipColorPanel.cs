/*
 * Shows a colour swatch for items that implement the colour provider interface; other items hide
 * the panel by returning false.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipColorPanel : TooltipPanelBase
{
	public Image ColorImage;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Color;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		ITooltipColorProvider colorInfo = instance as ITooltipColorProvider;
		if (colorInfo == null) return false;
		this.ColorImage.color = colorInfo.GetColor();
		return true;
	}
}
