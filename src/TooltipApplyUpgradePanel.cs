/*
 * Describes an upgrade-applying item as a bold cost line in a configured colour and size, followed
 * by the upgrade's description. With no applier component it clears the text and returns false.
 */
using UnityEngine;
using UnityEngine.UI;
using Candlelight;

public class TooltipApplyUpgradePanel : TooltipPanelBase
{
	public Text PanelText;
	public Color UpgradeCostColor;
	public int UpgradeCostSize;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.ApplyUpgrade;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
    {
        ItemComponentItemMutatorApplier mutator = instance.GetComponent<ItemComponentItemMutatorApplier>(false);
        if (mutator == null)
        {
	        PanelText.text = string.Empty;
            return false;
        }
        // A non-empty custom tooltip description wins over the mutator's generated text.
        string description = !string.IsNullOrEmpty(mutator.TooltipDescription) ? mutator.TooltipDescription : mutator.Mutator.GetDescriptionText();
        string costString = LocalizationUtilities.TryTranslation("UI/Tooltips/Upgrade Cost") + ": " + mutator.UpgradeCost;
		// Placeholders: {1} colour hex, {2} font size, {3} cost text, {4} the unique marker, and
		// {0} the description on the next line. A unique upgrade costing 3 shows the cost text
		// followed by an italic "(Unique)".
		PanelText.text = string.Format
		(
			"<color={1}><b><size={2}>{3}{4}</size></b></color>\n{0}",
			description,
			UpgradeCostColor.ToHexString(),
			UpgradeCostSize,
			costString,
			!mutator.UniqueUpgrade ? string.Empty : " <i>(Unique)</i>"
		);
		return true;
	}
}
