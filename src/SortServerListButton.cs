/*
 * Serves as a clickable column header that sorts the server list. A click sets every other
 * header's state to Off, steps its own state, and asks ServerManager to sort by its SortType and
 * redraw. Each frame it rebuilds its label from the localized key plus an arrow for the direction,
 * dimming the header while its state is Off.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScript(Exclude = true)]
public class SortServerListButton : HurtMonoBehavior, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
    private List<SortServerListButton> _otherServerListButtons;

    public ServerSortType SortType;
    public ServerSortState ServerSortState;
    public ServerBrowserWindow ServerBrowserWindow;
    public Color HoverColor;
    public Color DefaultColor;
    public Color ClickColor;

    [LocalizationKey]
    public string Label;

    private Text _text;
    private CanvasRenderer _canvasRenderer;

    private void Awake() {
        _text = GetComponentInChildren<Text>();
        _canvasRenderer = GetComponent<CanvasRenderer>();

        // Collects every other header present when this one wakes; headers created later are not
        // reset by this one's clicks.
        _otherServerListButtons = new List<SortServerListButton>(FindObjectsOfType<SortServerListButton>());
        _otherServerListButtons.Remove(this);
    }

    public void SetServerSortState(ServerSortState value) {
        ServerSortState = value;
    }

    private void Update() {
        StringBuilder builder = new StringBuilder(LocalizationUtilities.TryTranslation(Label));

        if (ServerSortState == ServerSortState.Off) {
            // Alpha 0.3 dims the header while it is not the active sort column.
            _canvasRenderer.SetAlpha(0.3f);
        }
        else {
            _canvasRenderer.SetAlpha(1f);

            switch (ServerSortState) {
                case ServerSortState.Ascending:
                    builder.Append("   ▲");
                    break;
                case ServerSortState.Descending:
                    builder.Append("   ▼");
                    break;
                default:
                    break;
            }
        }

        _text.text = builder.ToString();
    }


    public void OnPointerClick(PointerEventData eventData) {
        for (int i = 0; i < _otherServerListButtons.Count; i++) {
            _otherServerListButtons[i].SetServerSortState(ServerSortState.Off);
        }

        // Descending wraps back to Ascending; any state below Descending in the enum's order moves
        // up one value.
        if (ServerSortState < ServerSortState.Descending) ServerSortState++;
        else ServerSortState = ServerSortState.Ascending;

        // refresh is true so the window redraws right after the sort. The other headers' labels
        // pick up their Off state in their own next Update.
        ServerManager.Instance.SortServerList(SortType, ServerSortState, true);
    }

    public void OnPointerEnter(PointerEventData eventData) {
    }

    public void OnPointerExit(PointerEventData eventData) {
    }
}
