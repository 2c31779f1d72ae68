/*
 * Fills a tooltip line stating how much amber protecting an item costs, or that it is protected
 * automatically. SetData picks the full-item path for ItemObject instances and the generator path
 * otherwise. Both paths evaluate a global cost curve at the item's amber value and round up, and a
 * cost of zero shows the automatic text. Full items also read a stored protection flag, while
 * generator items hide the panel when they drop on death.
 */
using Candlelight;
using UnityEngine;
using UnityEngine.UI;

public class TooltipAmberProtectionPanel : TooltipPanelBase
{
	public Text AmberProtectionLabel;

	/// <summary>
	/// Protected and automatic states use ProtectedColor; unprotected states use UnProtectedColor.
	/// </summary>
	public Color ProtectedColor = new Color(1f, 0.8392157f, 0.07450981f);
	public Color UnProtectedColor = new Color(1f, 0.1882353f, 0.07450981f);

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.AmberProtection;
	}
	
	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		if (instance is ItemObject)
		{
			return SetDataFullItem(instance);
		}
		else
		{
			//It really isn't worth doing the synthetic object swaparoo for this, there are no serverside components that are needed for this.
			return SetDataGenerator(instance);
		}
	}

	/// <summary>
	/// Returns false when the item has no protection storage component, which hides the panel. The
	/// data provider fetched below is used without a null check.
	/// </summary>
	private bool SetDataFullItem(IItemComponentObject instance)
	{
		//server side component
		var protection = instance.GetComponent<ItemComponentAmberProtectionStorage>(false);
		if (protection == null) return false;

		//client side component
		var dataProvider = instance.GetComponent<ItemComponentDataProvider>(false);

		// Worked example: a curve value of 4.2 rounds up to 5, and a burn percent of 0.2 gives
		// ceil(5 * 0.8) = 4 as the burn-reduced value.
		int protectionValue = Mathf.CeilToInt(GlobalItemManager.Instance.AmberProtectionCostCurve.Evaluate(dataProvider.AmberValue));
		int actualProtectionValue = Mathf.CeilToInt(protectionValue * (1f - GameManager.Instance.ServerConfig.AmberProtectionBurnPercent));
		ItemGeneratorAsset amberItem = RuntimeAssetManager.Instance.RefList.AmberItem;
		// IsProtected is a set of level flags, and any nonzero value counts as protected.
		if (protection.IsProtected != 0)
		{
			if (protectionValue == 0)
			{
				AmberProtectionLabel.text = LocalizationUtilities.TryTranslation("UI/Tooltips/Amber Protection Auto");
				AmberProtectionLabel.color = ProtectedColor;
			}
			else
			{
				// The burn-reduced value is shown only when the IsComplete flag is set; a
				// protected but incomplete item shows "0".
				bool isComplete = (protection.IsProtected & AmberProtectionLevel.IsComplete) != 0;
				AmberProtectionLabel.text = string.Format(
					LocalizationUtilities.TryTranslation("UI/Tooltips/Amber Protection Protected Format"),
					isComplete ? actualProtectionValue.ToString() : "0",
					LocalizationUtilities.TryTranslation(amberItem.GetNameKey())
				);
				AmberProtectionLabel.color = ProtectedColor;
			}
		}
		else
		{
			// The unprotected text shows the full curve cost, with no burn reduction.
			AmberProtectionLabel.text = string.Format(
				LocalizationUtilities.TryTranslation("UI/Tooltips/Amber Protection Unprotected Format"),
				protectionValue.ToString(),
				LocalizationUtilities.TryTranslation(amberItem.GetNameKey())
			);
			AmberProtectionLabel.color = UnProtectedColor;
		}

		return true;
	}

	/// <summary>
	/// Reads only the client data provider, so generator items need no server storage component.
	/// </summary>
	private bool SetDataGenerator(IItemComponentObject instance)
	{
		//client side component
		var dataProvider = instance.GetComponent<ItemComponentDataProvider>(false);

		int protectionValue = Mathf.CeilToInt(GlobalItemManager.Instance.AmberProtectionCostCurve.Evaluate(dataProvider.AmberValue));
		ItemGeneratorAsset amberItem = RuntimeAssetManager.Instance.RefList.AmberItem;
		// Items that drop on death hide the panel whatever their cost. This check runs after the
		// cost is computed, so the cost is unused in that case.
		if (dataProvider.DropsOnDeath)
		{
			return false;
		}
		else if (protectionValue == 0)
		{
			AmberProtectionLabel.text = LocalizationUtilities.TryTranslation("UI/Tooltips/Amber Protection Auto");
			AmberProtectionLabel.color = ProtectedColor;
		}
		else
		{
			AmberProtectionLabel.text = string.Format(
				LocalizationUtilities.TryTranslation("UI/Tooltips/Amber Protection Unprotected Format"),
				protectionValue.ToString(),
				LocalizationUtilities.TryTranslation(amberItem.GetNameKey())
			);
			AmberProtectionLabel.color = UnProtectedColor;
		}

		return true;
	}
}
