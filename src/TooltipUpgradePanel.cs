/*
 * Shows an item's upgrade points as "label: current/limit" text, plus a slider filled by current
 * over limit. Items with an upgrade storage component show its live values, which LateUpdate
 * re-reads every frame. Items with only an upgrade config show 0 against the config's limit once
 * and are not refreshed. Items with neither log an error and return false.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipUpgradePanel : TooltipPanelBase
{
    public Text PanelText;

    public Slider UpgradePointSlider;

    private ItemComponentUpgradeStorage _upgradeStorage;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.UpgradePoints;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
    {
        ItemComponentUpgradeStorage upgradeStorage = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentUpgradeStorage>(false);
        int current = 0;
        int limit = 0;
        string label = LocalizationUtilities.TryTranslation("UI/Tooltips/Upgrade Points");
        if (upgradeStorage != null)
        {
            // Both values are cast to int, dropping any fraction.
            current = (int)upgradeStorage.UpgradePointsCurrent;
            limit = (int)upgradeStorage.UpgradePointsLimit;
            this._upgradeStorage = upgradeStorage;
        }
        else
        {
            ItemComponentUpgradeConfig upgradeConfig = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentUpgradeConfig>(false);
            if (upgradeConfig == null)
            {
                Debug.LogErrorFormat("couldn't find ItemComponentUpgradeStorage or ItemComponentUpgradeConfig on {0}, couldn't display tooltip", new object[]
                {
                    instance.GetNameKey()
                });
                return false;
            }
            limit = (int)upgradeConfig.UpgradePointsLimit;
            this._upgradeStorage = null;
        }
        // The label is argument 2 but is printed first. With 3 of 10 points the text reads the
        // label then ": 3/10", and the slider is set to 0.3.
        this.PanelText.text = string.Format("{2}: {0}/{1}", current.ToString(), limit.ToString(), label);
        this.UpgradePointSlider.value = (float)current / (float)limit;
        return true;
    }

    private void LateUpdate()
    {
        // This is null when SetData fell back to the config, so config-only items are not
        // refreshed here.
        if (this._upgradeStorage == null)
        {
            return;
        }
        string label = LocalizationUtilities.TryTranslation("UI/Tooltips/Upgrade Points");
        int current = (int)this._upgradeStorage.UpgradePointsCurrent;
        int limit = (int)this._upgradeStorage.UpgradePointsLimit;
        this.PanelText.text = string.Format("{2}: {0}/{1}", current.ToString(), limit.ToString(), label);
        this.UpgradePointSlider.value = (float)current / (float)limit;
    }
}
