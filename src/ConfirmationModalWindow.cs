/*
 * A modal yes/no dialog. Callers add listeners to OnConfirm or OnCancel and set the message;
 * either button invokes its event and then closes the dialog.
 */
using UnityEngine.UI;

public class ConfirmationModalWindow : ModalWindowBase<ConfirmationModalWindow>
{
	public VoidEvent OnConfirm;

	public VoidEvent OnCancel;

	public Button ConfirmButton;

	public Button CancelButton;

	public Text Message;

	protected override void Awake()
	{
		base.Awake();
		ConfirmButton.onClick.AddListener(Confirm);
		CancelButton.onClick.AddListener(Cancel);
	}

	/// <summary>
	/// Closing removes all listeners, so listeners must be registered again for each use.
	/// </summary>
	protected override void OnClose()
	{
		Clear();
	}

	public void Confirm()
	{
		OnConfirm.SafeInvoke();
		Close();
	}

	public void Cancel()
	{
		OnCancel.SafeInvoke();
		Close();
	}

	public void Clear()
	{
		OnConfirm.RemoveAllListeners();
		OnCancel.RemoveAllListeners();
	}

	public void SetMessage(string msg)
	{
		Message.text = msg;
	}
}
