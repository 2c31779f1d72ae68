/*
 * Shows one server row in the browser list. Init copies an IServerListEntry's name, player count,
 * ping and map into the row's text fields. Update repaints the background and the wipe slider each
 * frame from that same entry. A click selects the row through ServerBrowserWindow, and a second
 * click within 0.2 seconds connects to it; a right click also copies the server's connection
 * address to the clipboard. The favourite toggle writes back to the entry and to
 * ServerFavoriteManager, and the Active flag lives on the entry, so the window switches the
 * highlighted row by setting it.
 */
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ServerListEntry : HurtMonoBehavior, IPointerClickHandler
{
    public enum EServerListEntryColumn
    {
        Name,
        Ping,		
        Players,
        Map,
        Version,
        NextWipe,
        LastWipe,
        Favourite
    }

    /// <summary>
    /// Entry the row displays; Update, clicks and the favourite toggle all read it. It stays null
    /// until Init succeeds, and while it is null Update and OnPointerClick return early.
    /// </summary>
    public IServerListEntry Game;

    public Text Name;
    public Text Ping;
    public Text Players;
    public Text Map;
    public Text Version;
    public Slider WipeSlider;
    public Text WipeUnknownText;
    public Text WipeDeltaText;
    public Toggle Favourite;
    private Image _backgroundImage;

    public GameObject FeaturedStar;

    public Color ActiveColor;
    public Color DefaultColor;
    public Color OfflineColor;
    private ServerBrowserWindow _serverBrowserWindow;
    /// <summary>
    /// Seconds since the last click that reset it. Update adds each frame's delta, and
    /// OnPointerClick compares the total with 0.2 to spot a double click.
    /// </summary>
    private float _lastClick;
    /// <summary>
    /// Guards ToggleFavourite: false while Init pushes the entry's favourite flag into the toggle,
    /// so a change event raised by that assignment cannot flip the entry's stored value.
    /// </summary>
    private bool _hasInit;

    private void Awake()
    {
        _backgroundImage = GetComponent<Image>();
        // Looked up once here; OnPointerClick uses it to select this row and to connect.
        _serverBrowserWindow = WindowManager.GetWindow<ServerBrowserWindow>(false);
    }

    public void Init(IServerListEntry info)
    {
        // A null entry is logged and ignored, leaving the previous Game and the texts as they
        // were.
        if (info == null)
        {
            Debug.LogError("Tried to init ServerListEntry with null");

            return;
        }

        Game = info;

        Name.text = info.GetServerName();
        int players = info.GetPlayers();
        int queueSize = info.QueueSize;
        // A negative player count shows an empty cell. With a queue, the format puts the queue
        // before the max, so 10 players, 50 slots and 3 queued read 10+3/50; with no queue it
        // reads 10/50.
        Players.text = players < 0 ? string.Empty : queueSize > 0 ? string.Format("{0}+{2}/{1}", players, info.GetMaxPlayers(), queueSize) : string.Format("{0}/{1}", players, info.GetMaxPlayers());
        int ping = info.GetPing();
        // A negative ping likewise shows blank.
        Ping.text = ping < 0 ? string.Empty : ping.ToString();
        Map.text = Cleanup(info.GetMap());

        _hasInit = false;

        Favourite.isOn = Game.Favourite;

        _hasInit = true;

        FeaturedStar.SetActive(Game.Featured);
    }

    /// <summary>
    /// Removes every occurrence of the listed tag prefixes and words anywhere in the string, then
    /// trims outer whitespace; a null argument throws on the first Replace.
    /// </summary>
    public static string Cleanup(string s)
    {
        s = s.Replace("<i", string.Empty);
        s = s.Replace("<b", string.Empty);
        s = s.Replace("<size", string.Empty);
        s = s.Replace("<material", string.Empty);
        s = s.Replace("<quad", string.Empty);

        s = s.Replace("Bankroll", string.Empty);
        s = s.Replace("Developer", string.Empty);

        s = s.Trim();
        return s;
    }


   void Update()
    {
        // Accumulates before the validity check, so the double-click timer keeps running even
        // while the entry is invalid.
        _lastClick += Time.deltaTime;

        if (Game == null || !Game.IsValid())
        {
            WipeDeltaText.color = Color.clear;
            return;
        }

        if (Game.Active)
        {
            SetBackgroundColor(ActiveColor);
        }
        else
        {
            SetBackgroundColor(DefaultColor);
        }

        // Both wipe times must be positive. ServerManager stores -1 when a wipe rule value doesn't
        // parse, which lands in the unknown branch below.
        if (Game.LastWipe > 0 && Game.NextWipe > 0)
        {
            int now = DateTimeX.ToUtcInt(DateTime.UtcNow);

            int delta = Game.NextWipe - Game.LastWipe;

            // The slider shows how much of the wipe cycle has passed. With LastWipe 1000, NextWipe
            // 1600 and now 1300, delta is 600 and the value is 300 / 600 = 0.5; times before or
            // after the cycle clamp to 0 or 1.
            WipeSlider.SetValue(Mathf.Clamp((float)(now - Game.LastWipe) / delta, 0.00f, 1.00f), 0.01f);
            WipeUnknownText.color = Color.clear;
            // delta is taken as seconds, so the label shows the length of the whole cycle (600
            // gives ten minutes), not the time remaining.
            TimeSpan wipeStatusTimeSpan = new TimeSpan(0, 0, 0, delta);
            WipeDeltaText.text = wipeStatusTimeSpan.ToApproximateString(false);
            WipeDeltaText.color = Color.white;
        }
        else
        {
            // Unknown wipe times show a small fixed fill, with the unknown label shown in place of
            // the duration.
            WipeSlider.SetValue(0.1f, 0.01f);
            WipeUnknownText.color = Color.white;
            WipeDeltaText.color = Color.clear;
        }
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        if (Game == null || !Game.IsValid())
        {
            return;
        }

        // Right click copies the address through a throwaway TextEditor, which writes to the
        // system clipboard.
        if (eventData.button == PointerEventData.InputButton.Right && Game != null)
        {
            TextEditor editor = new TextEditor();
            editor.text = Game.GetConnectionAddressString();
            editor.SelectAll();
            editor.Copy();
        }

        // A click within 0.2 seconds of the last reset connects. The timer is not reset on that
        // click, so only a slower click starts a new window.
        if (_lastClick < 0.2f)
        {
            _serverBrowserWindow.ConnectSelected();
        }
        else
        {
            _lastClick = 0f;
        }

        // Selection runs after the connect check, so the first click of a double click makes this
        // row active before the second one connects it.
        if (!Game.Active)
        {
            _serverBrowserWindow.SetActiveServerListEntry(this);
        }
    }

    /// <summary>
    /// Flips the entry's flag and mirrors it into ServerFavoriteManager: adding stores both name
    /// and address, while removing goes by address alone.
    /// </summary>
    public void ToggleFavourite()
    {
        if (!_hasInit || Game == null)
        {
            return;
        }

        Game.Favourite = !Game.Favourite;

        if (Game.Favourite)
        {
            ServerFavoriteManager.AddFavourite(Game.GetServerName(), Game.GetConnectionAddressString());
        }
        else
        {
            ServerFavoriteManager.RemoveFavourite(Game.GetConnectionAddressString());
        }
    }

    /// <summary>
    /// These only set the entry's flag; Update turns it into the background colour on the next
    /// frame.
    /// </summary>
    public void SetInactive()
    {
        if (Game != null)
        {
            Game.Active = false;
        }
    }

    public void SetActive()
    {
        if (Game != null)
        {
            Game.Active = true;
        }
    }



    private void SetBackgroundColor(Color color)
    {
        _backgroundImage.color = color;
    }

    /// <summary>
    /// Name, Map, Players and Ping hide the parent object of their text, and Favourite hides the
    /// toggle itself. Version and the two wipe columns have no case here, so nothing changes for
    /// them.
    /// </summary>
    public void SetColumnEnabled(EServerListEntryColumn column, bool value)
    {
        switch (column)
        {
            case EServerListEntryColumn.Name:
                Name.transform.parent.gameObject.SetActive(value);
                break;
            case EServerListEntryColumn.Map:
                Map.transform.parent.gameObject.SetActive(value);
                break;
            case EServerListEntryColumn.Players:
                Players.transform.parent.gameObject.SetActive(value);
                break;
            case EServerListEntryColumn.Ping:
                Ping.transform.parent.gameObject.SetActive(value);
                break;
            case EServerListEntryColumn.Favourite:
                Favourite.gameObject.SetActive(value);
                break;
        }
    }
}
