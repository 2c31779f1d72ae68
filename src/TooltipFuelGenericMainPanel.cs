/*
 * Shows a fuel item's burn temperature and burn speed, passed as {0} and {1} to a localized
 * format. Items without a fuel component hide the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipFuelGenericMainPanel : TooltipPanelBase
{
	public Text FuelStats;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.FuelMain;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		ItemComponentFuel fuel = instance.GetComponent<ItemComponentFuel>(false);
		if (fuel == null) return false;

		string burningFormat = LocalizationUtilities.TryTranslation("UI/Tooltips/Fuel Item Details");
		float burnTemp = fuel.BurnTemperature;
		float burnSpeed = fuel.BurnSpeed;
		FuelStats.text = string.Format(burningFormat, burnTemp, burnSpeed);

		return true;
	}
}
