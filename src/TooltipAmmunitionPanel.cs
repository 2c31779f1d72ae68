/*
 * Shows an item's translated ammo type and, when a maximum is set, its current and maximum count,
 * wrapped in a localized display format. Returns false when either the ammo config or the ammo
 * storage component is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipAmmunitionPanel : TooltipPanelBase
{
	public Text AmmoText;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Ammunition;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		ItemComponentAmmoConfig ammoConfig = instance.GetComponent<ItemComponentAmmoConfig>(false);
		ItemComponentAmmoStorage ammoStorage = instance.GetComponent<ItemComponentAmmoStorage>(false);
		if (ammoStorage == null || ammoConfig == null) return false;

		int maxAmmo = ammoStorage.MaxAmmo;
		string ammoTypeString = LocalizationUtilities.TryTranslation(ammoConfig.AmmoType.DataProvider.NameKey);
		string ammoString = LocalizationUtilities.TryTranslation("UI/Tooltips/Ammo Display Format");

		// The chained assignment writes the bare type name to AmmoText, which the final assignment
		// below replaces.
		string ammoStringExpanded = AmmoText.text = ammoTypeString;
		// A maximum of zero leaves just the type name; otherwise current 12 and max 30 give "Name:
		// 12/30".
		if (maxAmmo != 0)
		{
			ammoStringExpanded = string.Format("{0}: {1}/{2}",
				ammoTypeString, ammoStorage.CurrentAmmo, maxAmmo);
		}
		AmmoText.text = string.Format(ammoString,
			ammoStringExpanded);
		return true;
	}
}
