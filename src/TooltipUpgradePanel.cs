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
        // Storage supplies live current and limit values and is polled in LateUpdate. Config
        // supplies only the limit, with current shown as 0 and no polling.
        ItemComponentUpgradeStorage component = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentUpgradeStorage>(false);
        int num = 0;
        int num2 = 0;
        string text = LocalizationUtilities.TryTranslation("UI/Tooltips/Upgrade Points");
        if (component != null)
        {
            // Casts truncate fractional points.
            num = (int)component.UpgradePointsCurrent;
            num2 = (int)component.UpgradePointsLimit;
            this._upgradeStorage = component;
        }
        else
        {
            ItemComponentUpgradeConfig component2 = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentUpgradeConfig>(false);
            if (component2 == null)
            {
                Debug.LogErrorFormat("couldn't find ItemComponentUpgradeStorage or ItemComponentUpgradeConfig on {0}, couldn't display tooltip", new object[]
                {
                    instance.GetNameKey()
                });
                return false;
            }
            num2 = (int)component2.UpgradePointsLimit;
            this._upgradeStorage = null;
        }
        // Placeholders are reordered so the label comes first, for example "Upgrade Points: 3/10".
        this.PanelText.text = string.Format("{2}: {0}/{1}", num.ToString(), num2.ToString(), text);
        // 3 of 10 gives 0.3. A limit of 0 divides by zero in float arithmetic rather than
        // throwing.
        this.UpgradePointSlider.value = (float)num / (float)num2;
        return true;
    }

    private void LateUpdate()
    {
        // Only a storage-backed item needs per-frame refresh.
        if (this._upgradeStorage == null)
        {
            return;
        }
        string text = LocalizationUtilities.TryTranslation("UI/Tooltips/Upgrade Points");
        int num = (int)this._upgradeStorage.UpgradePointsCurrent;
        int num2 = (int)this._upgradeStorage.UpgradePointsLimit;
        this.PanelText.text = string.Format("{2}: {0}/{1}", num.ToString(), num2.ToString(), text);
        this.UpgradePointSlider.value = (float)num / (float)num2;
    }
}
