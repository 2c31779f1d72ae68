/*
 * Writes the ammo readout as the translated ammo label followed by current/total, so 5 and 30 give
 * "<label>: 5/30". Clear blanks the readout.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AmmoUIPanel : Singleton<AmmoUIPanel>
{
    public Text Label;

    public AmmoUIPanel()
    {
    }

    public void SetAmmoCount(int current, int total)
    {
        Label.text = string.Format("{0}: {1}/{2}", LocalizationUtilities.TryTranslation("ItemCategories/Ammo"), current.ToString(), total.ToString());
    }

    public void Clear()
    {
        Label.text = string.Empty;
    }
}
