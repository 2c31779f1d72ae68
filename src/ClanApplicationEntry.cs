/*
 * One row for a pending clan application. BindSteamID stores the applicant's ID, and the accept
 * and deny handlers pass it to the local clan; when there is no local clan they log a warning and
 * do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class ClanApplicationEntry : MonoBehaviour
{

	public Text NameLabel;

	public Text SteamIDLabel;

	/// <summary>
	/// Holds 0 until BindSteamID runs.
	/// </summary>
	private ulong _steamID;

	public void BindSteamID(ulong steamID)
	{
		_steamID = steamID;
		SteamIDLabel.text = steamID.ToString();
	}

	public void OnAccept()
	{
		Clan localClan = SingletonSlowUpdater<ClanManager>.Instance.LocalClan;
		if (localClan == null)
		{
			Debug.LogWarning("ClanApplicationEntry.OnAccept() called when local was null");
			return;
		}
		localClan.TryAcceptApplication(_steamID);
	}

	public void OnDeny()
	{
		Clan localClan = SingletonSlowUpdater<ClanManager>.Instance.LocalClan;
		if (localClan == null)
		{
			Debug.LogWarning("ClanApplicationEntry.OnDeny() called when local was null");
			return;
		}
		localClan.TryDenyApplication(_steamID);
	}
}
