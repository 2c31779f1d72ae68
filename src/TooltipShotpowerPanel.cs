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
        // SetData requires a projectile attack configuration and always returns true. Launch
        // velocity fills the metres-per-second format.
        ItemComponentProjectileAttackConfiguration component = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentProjectileAttackConfiguration>(true);
        string arg = LocalizationUtilities.TryTranslation("UI/Tooltips/Metres per Second");
        this.ShotpowerText.text = string.Format(arg, component.Settings.LaunchVelocity);
        return true;
    }
}
