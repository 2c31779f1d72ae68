/*
 * Modal for entering a name. Accept cleans the text, checks its length and passes it to
 * ExecuteAction, then clears the fields and closes; opening always starts from an empty box.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemNamerWindow : ModalWindowBase<ItemNamerWindow>
{
    public InputField TextBox;
    public Text ValidationText;
    public Action<string> ExecuteAction;

    public DisplaySlotProxy DisplaySlot;

    public void Accept()
    {
        // With no action set, Accept does nothing and the window stays open.
        if (ExecuteAction == null)
        {
            return;
        }

        string trimmed = TextBox.text.Trim();
        trimmed = ChatManagerServer.CleanupGeneral(trimmed);
        // Length is counted after trimming and cleanup and must be 4 to 20 characters; for
        // example, "  ab  " becomes "ab" and is too short.
        if (trimmed.Length < 4)
        {
            ValidationText.text = LocalizationUtilities.TryTranslation("Validation/Too Short").ToUpper();
            return;
        }
        if (trimmed.Length > 20)
        {
            ValidationText.text = LocalizationUtilities.TryTranslation("Validation/Too Long").ToUpper();
            return;
        }
        ExecuteAction(trimmed);

        //reset after accepting name

        TextBox.text = string.Empty;
        ValidationText.text = string.Empty;

        Close();
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        TextBox.text = string.Empty;
        ValidationText.text = string.Empty;
    }

    protected override void Awake()
    {
        base.Awake();

        DisplaySlot = GetComponentInChildren<DisplaySlotProxy>();
    }

    public override bool ShouldLockInput()
    {
        return true;
    }
}
