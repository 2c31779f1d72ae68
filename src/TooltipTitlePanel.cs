/*
 * Sets the tooltip title: the item's translated, uppercased name coloured by rarity, a name
 * override when the item has one, and a blueprint badge for blueprint items. The panel accepts
 * blueprint items.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TooltipTitlePanel : TooltipPanelBase
{
    public Text TitleText;

    public GameObject BlueprintPanel;

    public Text BlueprintText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Title;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        this.BlueprintPanel.SetActive(instance.IsBlueprint());
        this.BlueprintText.text = LocalizationUtilities.TryTranslation("Blueprint").ToUpper();
        this.TitleText.text = LocalizationUtilities.TryTranslation(instance.GetNameKey()).ToUpper();
        this.TitleText.color = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.GetRarityColor(instance.GetRarity());
        // Fallback for a name key whose translation comes back empty.
        if (string.IsNullOrEmpty(this.TitleText.text))
        {
            this.TitleText.text = "UNIDENTIFIED ITEM";
        }
        ItemComponentNameOverride nameOverride = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentNameOverride>(false);
        if (nameOverride != null)
        {
            this.TitleText.text = LocalizationUtilities.TryTranslation(nameOverride.NameKey).ToUpper();
        }
        // Checked again because the override's translation can also be empty, and it replaces the
        // earlier text, including the first fallback.
        if (string.IsNullOrEmpty(this.TitleText.text))
        {
            this.TitleText.text = "UNIDENTIFIED ITEM";
        }
        return true;
    }

    public override bool CanTargetBlueprintItem()
    {
        return true;
    }
}
