/*
 * One roster row that shows a member's name, Steam ID and rank. Clicking it passes those values to
 * the clan window's focused-member panel and scrolls there.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods = false)]
public class ClanRosterEntry : MonoBehaviour
{
    public Button ThisButton;

    public Text NameLabel;
    public Text SteamIDLabel;
    private ulong _boundSteamID;

    public Text RankLabel;
    private EClanRank _rank;

    /// <summary>
    /// The row's button is clickable only when localIsAdmin is true.
    /// </summary>
    public void SetData(ulong steamID, string playerName, EClanRank rank, bool localIsAdmin)
    {
        _boundSteamID = steamID;
        SteamIDLabel.text = steamID.ToString();

        NameLabel.text = playerName;

        _rank = rank;
        RankLabel.text = rank.ToString();

        SetInteractable(localIsAdmin);
    }

    public void OnClick()
    {
        SuperClanWindow clanWindow = WindowManager.GetWindow<SuperClanWindow>(false);
        if (clanWindow == null)
        {
            Debug.LogError("Couldn't find clan window, this shouldn't happen!");
            return;
        }
        // The name is taken back from the label because only the Steam ID and rank are kept in
        // fields.
        clanWindow.FocusedMemberPanel.SetData(_boundSteamID, NameLabel.text, _rank);
        clanWindow.ScrollToFocusMember();
    }

    public void SetInteractable(bool interactable)
    {
        ThisButton.interactable = interactable;
    }
}
