/*
 * A UI button that hands its fixed Identifier to the construction browser window on click, which
 * refreshes the material display and applies the identifier if it is a known browser identifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistinctIdentifierSetterButton : HurtMonoBehavior
{

    public ConstructionAttachmentIdentifier Identifier;

    private Button _button;

    public void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var window = WindowManager.GetWindow<ConstructionBrowserWindow>();
        window.SetConstructionItemIdentifier(Identifier);
    }
}
