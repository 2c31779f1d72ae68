/*
 * Shows a text label and a fill bar that UpdateData sets together.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugEquipBar : Singleton<DebugEquipBar>
{
    public Text Text;
    public Image Progress;

    public void UpdateData(string text, float value)
    {
        Text.text = text;
        Progress.fillAmount = value;
    }
}
