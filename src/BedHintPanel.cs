/*
 * Shows or hides the hint by toggling its Canvas, and refreshes the localized text each time it is
 * shown.
 */
using UnityEngine;

public class BedHintPanel : Singleton<BedHintPanel>
{
    public Canvas PanelCanvas;
    public LocalizedText TranslationComponent;

    public BedHintPanel()
    {
    }

    public void SetVisibility(bool visible)
    {
        this.PanelCanvas.enabled = visible;
        if (visible)
        {
            this.TranslationComponent.Refresh();
        }
    }
}
