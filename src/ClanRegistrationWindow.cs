/*
 * Modal form where a player enters a clan name, tag, description and color, checks them locally
 * against the ClanManager registry, and then asks the manager to send a creation request together
 * with the consumable id set earlier. The create button stays disabled while a request is pending
 * and is re-enabled by a server error or by reopening the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClanRegistrationWindow : ModalWindowBase<ClanRegistrationWindow>
{
    public InputField NameField;
    public InputField TagField;
    public InputField DescriptionField;
    public HSVColorPanel ColorPicker;

    public Text ValidationText;

    public Button CreateButton;

    private int _consumableId;
    private Color _lastColor;

    public void OnCreate()
    {
        if (ClanManager.Instance.LocalClan != null)
        {
            Debug.LogError("You are already in a clan");
            ValidationText.text = LocalizationUtilities.TryTranslation("Alerts/Already in Clan");
            return;
        }

        // The name is trimmed and cleaned as the server does, so the local availability check
        // tests the same string the server will.
        string currentName = NameField.text.Trim();

        currentName = ChatManagerServer.CleanupGeneral(currentName);

        if (string.IsNullOrEmpty(currentName))
        {
            Debug.LogError("Clan name was empty!");
            ValidationText.text = LocalizationUtilities.TryTranslation("UI/Clan/Empty Clan Name Error");
            return;
        }

        if (!ClanManager.Instance.ClanNameAvailable(currentName))
        {
            Debug.LogErrorFormat("{0} is already registered as a clan!", currentName);
            string tip = LocalizationUtilities.TryTranslation("UI/Clan/Clan Name Already Registered");
            ValidationText.text = string.Format(tip, currentName);

            return;
        }

        // The tag is checked as typed; the server cleans it again and repeats the length and
        // availability checks.
        if (string.IsNullOrEmpty(TagField.text) || TagField.text.Length < 2)
        {
            Debug.LogError("Clan tag was too short");
            ValidationText.text = LocalizationUtilities.TryTranslation("Alerts/Clan Tag too Short");
            return;
        }
        
        if (!ClanManager.Instance.ClanTagAvailable(TagField.text))
        {
            Debug.LogErrorFormat("{0} is an already registered clan tag", TagField.text);
            string tip = LocalizationUtilities.TryTranslation("UI/Clan/Tag Already Registered");
            ValidationText.text = string.Format(tip, TagField.text);

            return;
        }

        ClanManager.Instance.TryCreateClan(currentName, _consumableId, TagField.text, _lastColor, DescriptionField.text);
        ValidationText.text = string.Empty;
        // Disabled to stop repeat requests until OnServerError or OnOpen turns it back on.
        CreateButton.interactable = false;
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        ValidationText.text = string.Empty;
        // Only the name is cleared; the tag and description keep their previous text.
        NameField.text = string.Empty;

        CreateButton.interactable = true;
        
        // Each opening starts with a random color pushed to the picker, and the listener added in
        // Awake keeps _lastColor in step with later picks.
        _lastColor = Random.ColorHSV();
        ColorPicker.OnColorPicked(_lastColor);
    }

    public override bool ShouldLockInput()
    {
        return true;
    }

    public override bool ShouldLockInput4RealThisTime()
    {
        return true;
    }

    public void OnServerError(string errorMsg)
    {
        ValidationText.text = errorMsg;
        CreateButton.interactable = true;
    }

    /// <summary>
    ///     The consumable item that was used to open this registration window
    /// </summary>
    /// <param name="id"></param>
    public void SetConsumableId(int id)
    {
        _consumableId = id;
    }

    protected override void Awake()
    {
        base.Awake();

        ColorPicker.OnColorChange.AddListener(x => { _lastColor = x; });
    }
}
