/*
 * Shows the local clan's header and member roster. OnOpen fills the header and asks ClanManager
 * for a roster, and ReceiveUpdateStream later rebuilds every row from the reply. The reply is read
 * in a fixed order: timestamp, local rank, an application count for officers and above, the
 * recruits, the officers, then the admin. Each row is inserted right after the online or offline
 * header, and the local rank decides which buttons show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using uLink;

[SDKScript(NoMethods = false)]
public class ClanRosterPanel : UnityEngine.MonoBehaviour
{
    public Transform ContentContainer;
    public Transform OnlineHeader;
    public Transform OfflineHeader;

    public Text NameLabel;
    public Text TagLabel;
    public Text DescriptionLabel;
    public Button LeaveClanButton;
    public Button ConfirmLeaveClanButton;
    public Button ViewAllClansButton;
    public Button ViewApplicationsButton;
    public Text ApplicationsButtonLabel;
    public Button ClanAdminButton;

    public ClanRosterEntry EntryPrefab;

    /// <summary>
    /// Rows from the last update. They are destroyed before each rebuild so rows never pile up.
    /// </summary>
    private List<ClanRosterEntry> _instancedEntries = new List<ClanRosterEntry>();

    private void ClearInstances()
    {
        foreach (ClanRosterEntry entry in _instancedEntries)
        {
            UnityEngine.Object.Destroy(entry.gameObject);
        }

        _instancedEntries.Clear();
    }

    public void OnOpen()
    {
        Clan localClan = ClanManager.Instance.LocalClan;

        if (localClan == null)
        {
            Debug.LogWarning("NULL CLAN EARLY EXIT");
            return;
        }

        NameLabel.text = localClan.ClanName;
        TagLabel.text = string.Format("[{0}]", localClan.ClanTag);
        TagLabel.color = localClan.ClanColor;
        DescriptionLabel.text = localClan.Description;

        // The leave confirmation is hidden so a reopened panel starts unconfirmed.
        ConfirmLeaveClanButton.gameObject.SetActive(false);

        ClanManager.Instance.RequestRosterUpdate();
    }

    public void ReceiveUpdateStream(uLink.BitStream stream)
    {
        if (ClanManager.Instance.LocalClan == null)
        {
            Debug.LogWarning("Received clan roster update stream but local clan was null");
            return;
        }
        // Old rows are cleared only after the null-clan check, so a rejected stream leaves the
        // previous roster in place.
        ClearInstances();

        Clan localClan = ClanManager.Instance.LocalClan;

        double timestamp = stream.ReadDouble();
        localClan.SetRosterTimestamp(timestamp);

        EClanRank localRank = (EClanRank)stream.ReadByte();
        this.InvalidateButtonsForRank(localRank);

        // The count byte is read only for Officer rank and above, so the sender must use the same
        // rule or every later field shifts.
        if (localRank >= EClanRank.Officer)
        {
            byte numApplications = stream.ReadByte();
            ViewApplicationsButton.interactable = (numApplications > 0);
            // A zero count shows the no-applications text. Otherwise the count is put into the
            // translated format string.
            ApplicationsButtonLabel.text = numApplications == 0 ? LocalizationUtilities.TryTranslation("UI/Clan/No Applications").ToUpper() : string.Format(LocalizationUtilities.TryTranslation("UI/Clan/View Applications").ToUpper(), numApplications);
        }
        
        DeserializeMemberset(stream, EClanRank.Recruit, localRank);

        DeserializeMemberset(stream, EClanRank.Officer, localRank);

        // The admin is a single record after the two member sets, and its row is never clickable.
        ulong adminSteamID = stream.ReadUInt64();
        string adminName = stream.ReadString();
        bool adminOnline = stream.ReadBoolean();
        ClanRosterEntry entry = UnityEngine.Object.Instantiate(EntryPrefab, this.ContentContainer);
        entry.SetData(adminSteamID, adminName, EClanRank.Admin, false);

        // Each row goes directly after its header, which pushes earlier rows down. Within a group,
        // rows therefore appear in reverse read order, and the admin ends up on top.
        int siblingIndex = !adminOnline ? OfflineHeader.GetSiblingIndex() + 1 : OnlineHeader.GetSiblingIndex() + 1;

        entry.transform.SetSiblingIndex(siblingIndex);
        _instancedEntries.Add(entry);
    }

    private void DeserializeMemberset(uLink.BitStream stream, EClanRank setRank, EClanRank localRank)
    {
        // A byte count limits each rank set to 255 members. Each member is a Steam ID, a name and
        // an online flag.
        byte count = stream.ReadByte();
        for (int i = 0; i != count; ++i)
        {
            ulong steamID = stream.ReadUInt64();
            string playerName = stream.ReadString();
            bool memberOnline = stream.ReadBoolean();

            ClanRosterEntry entry = UnityEngine.Object.Instantiate(EntryPrefab, this.ContentContainer);
            // Rows are clickable only when the local player is Admin.
            entry.SetData(steamID, playerName, setRank, localRank == EClanRank.Admin);

            int siblingIndex = !memberOnline ? OfflineHeader.GetSiblingIndex() + 1 : OnlineHeader.GetSiblingIndex() + 1;
            entry.transform.SetSiblingIndex(siblingIndex);
            _instancedEntries.Add(entry);
        }
    }

    public void OnLeaveClan()
    {
        if(ClanManager.Instance.LocalClan == null)
        {
            Debug.LogError("Local clan was null during OnLeaveClan()");
            return;
        }

        ClanManager.Instance.TryLeaveClan();
    }

    private void InvalidateButtonsForRank(EClanRank rank)
    {
        // Applications show for Officer and above. The admin panel shows only for Admin, and Admin
        // has no leave button.
        ViewApplicationsButton.gameObject.SetActive(rank >= EClanRank.Officer);
        ClanAdminButton.gameObject.SetActive(rank == EClanRank.Admin);
        LeaveClanButton.gameObject.SetActive(rank != EClanRank.Admin);
        // The confirm button stays visible only if it was already showing and the rank is not
        // Admin.
        ConfirmLeaveClanButton.gameObject.SetActive(ConfirmLeaveClanButton.gameObject.activeSelf && rank != EClanRank.Admin);
    }
}
