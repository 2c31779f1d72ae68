/*
 * Edits a sign's label in a window. Opening the window focuses the input field and keeps it
 * focused each Think, and the edited text is submitted through SignProxy.UpdateSign when the
 * interaction ends. SubmitChange sends nothing if the text is unchanged or no sign is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[UsedImplicitly]
public class SignWindow : InteractionWindowBase<SignWindow> {
    public InputField LabelEdit;

    private SignProxy _sign;

    private bool _isEditing;

    protected override void OnOpen() {
        base.OnOpen();

        Singleton<EventSystemManager>.Instance.SetActive(true);
        // Selecting the field through the event system before activating it lets typing go
        // straight into the label.
        Singleton<EventSystemManager>.Instance.EventSystem.SetSelectedGameObject(LabelEdit.gameObject);
        LabelEdit.ActivateInputField();
    }

    public override bool ShouldLockInput() {
        return IsOpen;
    }

    public override void Think() {
        if (!LabelEdit.isFocused) {
            LabelEdit.ActivateInputField();
        }

        if (_isEditing && EventSystem.current.currentSelectedGameObject != LabelEdit.gameObject) {
            SubmitChange();
        }
    }

    protected override void OnInteractionEnded() {
        SubmitChange();
    }

    public override void OnTargetSet(GameObject target) {
        _sign = target.GetComponent<SignProxy>();
        if (!_sign) {
            Debug.LogError("Failed to get sign!");
            return;
        }

        LabelEdit.text = _sign.Label;
    }

    public override bool RequiresInventory() {
        return false;
    }

    public void SubmitChange() {
        // Unchanged text is never sent, so closing without edits causes no network traffic.
        if (_sign == null || LabelEdit.text == _sign.Label) {
            return;
        }
        _isEditing = false;
        // The text is cleaned locally so the field shows what the server will store; the server
        // cleans it again on receipt.
        LabelEdit.text = ChatManagerServer.CleanupGeneral(LabelEdit.text);
        _sign.UpdateSign(LabelEdit.text);
    }
}
