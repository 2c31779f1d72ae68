/*
 * Detail view for one clan member, filled when a roster row is clicked. Its buttons send promote,
 * demote, kick or ownership-transfer requests for the stored Steam ID through the local clan.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods = false)]
public class FocusedMemberPanel : MonoBehaviour
{
    public Text NameLabel;
    public Text SteamIDLabel;
    /// <summary>
    /// Set by SetData and used as the target of every action below.
    /// </summary>
    private ulong _boundSteamID;

    public Text RankLabel;

    public Button PromoteButton;
    public Button DemoteButton;
    public Button KickButton;
    public Button TransferOwnershipButton;

    public void SetData(ulong steamID, string playerName, EClanRank rank)
    {
        _boundSteamID = steamID;
        SteamIDLabel.text = steamID.ToString();

        NameLabel.text = playerName;

        RankLabel.text = rank.ToString();

        // The buttons follow the member's rank. Recruits can be promoted, officers can be demoted,
        // and anyone but the admin can be kicked or given ownership. For example, an Officer shows
        // Demote, Kick and Transfer.
        PromoteButton.gameObject.SetActive(rank == EClanRank.Recruit);
        DemoteButton.gameObject.SetActive(rank == EClanRank.Officer);
        KickButton.gameObject.SetActive(rank != EClanRank.Admin);
        TransferOwnershipButton.gameObject.SetActive(rank != EClanRank.Admin);
    }

    public ulong GetBoundSteamID()
    {
        return _boundSteamID;
    }

    /// <summary>
    /// Each handler stops with an error when there is no local clan. Otherwise it only issues a
    /// request through the clan object, and this panel is not updated here.
    /// </summary>
    public void OnPromote()
    {
        if(ClanManager.Instance.LocalClan == null)
        {
            Debug.LogError("Local clan was null during OnPromote()!");
            return;
        }
        ClanManager.Instance.LocalClan.TryPromoteToOfficer(_boundSteamID);
    }

    public void OnDemote()
    {
        if (ClanManager.Instance.LocalClan == null)
        {
            Debug.LogError("Local clan was null during OnDemote()!");
            return;
        }
        ClanManager.Instance.LocalClan.TryDemoteToRecruit(_boundSteamID);
    }

    public void OnKick()
    {
        if (ClanManager.Instance.LocalClan == null)
        {
            Debug.LogError("Local clan was null during OnKick()!");
            return;
        }
        ClanManager.Instance.LocalClan.TryKickMember(_boundSteamID);
    }

    public void OnTransferOwnership()
    {
        if (ClanManager.Instance.LocalClan == null)
        {
            Debug.LogError("Local clan was null during OnTransferOwnership()!");
            return;
        }
        ClanManager.Instance.LocalClan.TryTransferOwnership(_boundSteamID);
    }
}
