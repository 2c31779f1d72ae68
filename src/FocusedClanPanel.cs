/*
 * Shows one clan picked elsewhere and lets the local player apply to it or withdraw an
 * application. SetFocusedClan must come before Invalidate, which refreshes the labels and buttons
 * from that clan.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods = false)]
public class FocusedClanPanel : MonoBehaviour
{
    private Clan _focusedClan;

    public Text ClanNameLabel;
    public Text ClanTagLabel;
    public Text ClanDescriptionPanel;
    public Text ClanPointsPanel;

    public Button SendApplicationButton;
    public Button RemoveApplicationButton;

    public void Invalidate()
    {
        if (_focusedClan == null)
        {
            Debug.LogError("focused clan was null during FocusedClanPanel.Invalidate()");
            return;
        }

        ClanNameLabel.text = _focusedClan.ClanName;
        ClanTagLabel.text = string.Format("[{0}]", _focusedClan.ClanTag);
        ClanTagLabel.color = _focusedClan.ClanColor;
        ClanDescriptionPanel.text = _focusedClan.Description;
        ClanPointsPanel.text = _focusedClan.ClanPoints + " Points";

        // Apply shows only when the player has no clan and has no application with this clan.
        // Withdraw shows whenever an application exists.
        SendApplicationButton.gameObject.SetActive(ClanManager.Instance.LocalClan == null && !_focusedClan.HasLocalApplication);
        RemoveApplicationButton.gameObject.SetActive(_focusedClan.HasLocalApplication);
    }

    public void SetFocusedClan(Clan clan)
    {
        _focusedClan = clan;
    }

    public Clan GetFocusedClan()
    {
        return _focusedClan;
    }

    /// <summary>
    /// This handler and the next assume SetFocusedClan has already set a clan.
    /// </summary>
    public void OnApply()
    {
        _focusedClan.TrySubmitApplication();
    }

    public void OnRemoveApplication()
    {
        _focusedClan.TryRemoveApplication();
    }
}
