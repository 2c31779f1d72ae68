/*
 * One clan row in a list. SetData fills the labels from a Clan and keeps a reference to it, and
 * OnFocus hands that clan to the open SuperClanWindow.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class ClanListEntry : MonoBehaviour
{

	private Clan _boundClan;

	public Text NameLabel;

	public Text TagLabel;

	public Text PointsLabel;

	public Text HasApplicationLabel;

	public void SetData(Clan clan)
	{
		// A null clan returns early, leaving the previous binding and labels as they were.
		if (clan == null)
		{
			Debug.LogError("ClanWindowRow.SetData() called for null clan!");
			return;
		}
		_boundClan = clan;
		NameLabel.text = clan.ClanName;
		TagLabel.text = $"[{clan.ClanTag}]";
		TagLabel.color = clan.ClanColor;
		// For example, 120 points shows as "120 Points".
		PointsLabel.text = clan.ClanPoints + " Points";
		HasApplicationLabel.gameObject.SetActive(clan.HasLocalApplication);
	}

	public void OnFocus()
	{
		SuperClanWindow window = WindowManager.GetWindow<SuperClanWindow>(false);
		if (window == null)
		{
			Debug.LogError("This shouldn't happen, what are you doing!?");
			return;
		}
		window.SetFocusedClan(_boundClan);
	}

	public Clan GetBoundClan()
	{
		return _boundClan;
	}
}
