/*
 * Shows the launch velocity from an item's projectile attack configuration in a translated
 * metres-per-second format. The configuration is read without a null check, so the item is
 * expected to carry it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipShotpowerPanel : TooltipPanelBase
{
    public Text ShotpowerText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Shotpower;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        ItemComponentProjectileAttackConfiguration attackConfig = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentProjectileAttackConfiguration>(true);
        string format = LocalizationUtilities.TryTranslation("UI/Tooltips/Metres per Second");
        this.ShotpowerText.text = string.Format(format, attackConfig.Settings.LaunchVelocity);
        return true;
    }
}
