/*
 * The header shows the selected tab's translated name in the selected color, or a hovered tab's
 * name in the hover color. Opening the window turns on the interaction tabs and collapses the map
 * window if one is returned. Closing it turns the tabs off and closes the left-side window.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[SDKScriptAttribute(NoMethods = false, InheritOveride = "SimpleWindow<CharacterWindow>")]
public class CharacterWindow : SimpleWindow<CharacterWindow>
{
    public Text Header;
    public string _selectedTranslationKey;

    public ImageContextHelper[] Tabs;

    public void ClearSelectedTab()
    {
        // Resets every tab to its default color.
        for (int i = 0; i < this.Tabs.Length; i++)
        {
            this.Tabs[i].SetDefaultColor();
        }
    }

    public void SetHeaderForTabMouseover(string translationKey)
    {
        this.Header.text = LocalizationUtilities.TryTranslation(translationKey).ToUpper();
        this.Header.color = RuntimeAssetManager.Instance.RefList.UIBuilder.HoverColor;
    }

    /// <summary>
    /// Restores the selected tab's name after a tab mouseover ends.
    /// </summary>
    public void SetHeaderDefault()
    {
        this.Header.text = LocalizationUtilities.TryTranslation(this._selectedTranslationKey).ToUpper();
        this.Header.color = RuntimeAssetManager.Instance.RefList.UIBuilder.SelectedColor;
    }

    public void SetSelected(string translationKey)
    {
        this._selectedTranslationKey = LocalizationUtilities.TryTranslation(translationKey).ToUpper();
        this.SetHeaderDefault();
    }

    protected override void OnOpen()
    {
        Singleton<InteractionTabManager>.Instance.SetActive(true);
        MapWindow map = WindowManager.GetWindow<MapWindow>(true);
        if (map != null)
        {
            map.Collapse();
        }
    }

    protected override void OnClose()
    {
        Singleton<InteractionTabManager>.Instance.SetActive(false);
        WindowManager.CloseLeftWindow();
    }
}
