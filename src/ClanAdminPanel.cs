/*
 * Handlers for the local player's clan admin panel. Each method reads LocalClan from the
 * ClanManager singleton. If there is no local clan, it logs an error and returns; otherwise it
 * forwards the action to that clan or fills the panel from it.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class ClanAdminPanel : MonoBehaviour
{

	public HurtInputField DescriptionInput;

	public Button ConfirmDisbandButton;

	public void OnUpdateDescription(string newDescription)
	{
		if (SingletonSlowUpdater<ClanManager>.Instance.LocalClan == null)
		{
			Debug.LogError("OnUpdateDescription called with null clan");
			return;
		}
		SingletonSlowUpdater<ClanManager>.Instance.LocalClan.TryUpdateDescription(newDescription);
	}

	public void OnDisband()
	{
		if (SingletonSlowUpdater<ClanManager>.Instance.LocalClan == null)
		{
			Debug.LogError("OnDisband called with null clan");
			return;
		}
		SingletonSlowUpdater<ClanManager>.Instance.LocalClan.TryDisband();
	}

	public void Invalidate()
	{
		if (SingletonSlowUpdater<ClanManager>.Instance.LocalClan == null)
		{
			Debug.LogError("ClanAdminPanel invalidated with null clan");
			return;
		}
		Clan localClan = SingletonSlowUpdater<ClanManager>.Instance.LocalClan;
		// Copies the clan's current description into the input field, then hides the disband
		// confirmation button.
		DescriptionInput.SetValue(localClan.Description);
		ConfirmDisbandButton.gameObject.SetActive(false);
	}
}
