/*
 * Drives the main menu: it shows or hides buttons, the background and the logo colour to match the
 * game state reported by GameManager, and routes button actions to GameManager, the UI focus
 * manager or a right-hand panel. Start sets the disconnected layout and subscribes to state
 * changes, after which UpdateFromState does all switching. One right-hand panel is tracked at a
 * time, and opening another closes the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuEvents : Singleton<MainMenuEvents>
{
    /// <summary>
    /// The panel currently open on the right, or null.
    /// </summary>
    private ISimpleWindow _focusedRightPanel;
    public Button ResumeButton;
    public Button DisconnectButton;
    public Button JoinButton;
	public Button LocalPlayButton;
    public Button OptionsButton;
    public Button QuitButton;
    public Button ChangeLogButton;

    public GameObject Background;
    public GameObject FadeBackImage;

    public OptionsMenu OptionsMenu;
    public ChangeLogWindow ChangeLogWindow;

    public Image LogoColorChange;
    public Color LogoGameActiveColor;
    public Color LogoGameInactiveColor;

    private void Start()
    {
        // The window from WindowManager replaces any ChangeLogWindow assigned in the inspector.
        ChangeLogWindow = WindowManager.GetWindow<ChangeLogWindow>(false);
        Singleton<GameManager>.Instance.OnGameStateChange += StateChanged;
        // Starting layout before any connection: join and change log shown, resume, disconnect,
        // local play and the fade image hidden.
        ResumeButton.gameObject.SetActive(false);
        DisconnectButton.gameObject.SetActive(false);
        FadeBackImage.gameObject.SetActive(false);
        JoinButton.gameObject.SetActive(true);
        ChangeLogButton.gameObject.SetActive(true);
		LocalPlayButton.gameObject.SetActive(false);
    }

    public void StateChanged(EGameState oldState, EGameState newState)
    {
        UpdateFromState(newState);
    }

    public void UpdateFromState(EGameState state)
    {
        // A connected client gets resume and disconnect, the fade image in place of the menu
        // background, and the in-game logo colour.
        if (state == EGameState.ClientReady || state == EGameState.ClientPlaying)
        {
            ResumeButton.gameObject.SetActive(true);
            DisconnectButton.gameObject.SetActive(true);
            Background.SetActive(false);
            FadeBackImage.SetActive(true);
            LocalPlayButton.gameObject.SetActive(false);
			OptionsButton.gameObject.SetActive(true);
			QuitButton.gameObject.SetActive(true);
            LogoColorChange.color = LogoGameActiveColor;
        }
        else if (state == EGameState.Hosting)
        {
            // Hosting only swaps buttons; background, fade image and logo colour stay as they
            // were.
            ResumeButton.gameObject.SetActive(false);
            DisconnectButton.gameObject.SetActive(true);
            LocalPlayButton.gameObject.SetActive(false);
            OptionsButton.gameObject.SetActive(true);
            QuitButton.gameObject.SetActive(true);
        }
        else
        {
            // Every other state counts as out of game: the full background returns and the main
            // menu is toggled through UIFocusManager.
            LogoColorChange.color = LogoGameInactiveColor;
            FadeBackImage.SetActive(false);
            Background.SetActive(true);
            Singleton<UIFocusManager>.Instance.ToggleMainMenu();
            ResumeButton.gameObject.SetActive(false);
            DisconnectButton.gameObject.SetActive(false);
            OptionsButton.gameObject.SetActive(true);
            QuitButton.gameObject.SetActive(true);
        }

        // A host with a visible window also gets the console opened.
        if (state == EGameState.Hosting && !Singleton<GameManager>.Instance.HeadlessBuild)
        {
            var console = WindowManager.GetWindow<ConsoleUIManager>(false);
            console.Open();
        }
    }

    public void Resume()
    {
        // Toggles the menu away and closes any menu windows still open.
        Singleton<UIFocusManager>.Instance.ToggleMainMenu();
        Singleton<UIFocusManager>.Instance.CloseAllMenuWindows();
    }

	public void Disconnect()
	{
		Singleton<GameManager>.Instance.Disconnect();
	}

	public void HostLocal()
	{
		// Port 12871 matches the one ConnectLocal uses, so a client on the same machine can join
		// this host.
		Singleton<GameManager>.Instance.Host(12871, null, "norbevo");
	}

    public void ConnectLocal()
    {
        if (_focusedRightPanel != null)
        {
            _focusedRightPanel.Close();
        }

        // Connects over the loopback address to the port HostLocal listens on.
        Singleton<GameManager>.Instance.Connect("127.0.0.1", 12871);
    }

    public void CancelConnect()
    {
        Singleton<GameManager>.Instance.CancelConnect();
    }

    public void OpenOptions()
    {
        ChangePanel(OptionsMenu);
    }

    public void OpenNews()
    {
    }

    public void OpenChangeLog()
    {
        ChangePanel(ChangeLogWindow);
    }

    public void OpenServerBrowser()
    {
        ChangePanel(WindowManager.GetWindow<ServerBrowserWindow>(false));
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void ChangePanel(ISimpleWindow window)
    {
        if (_focusedRightPanel != null)
        {
            _focusedRightPanel.Close();
        }

        // Passing the panel that is already open closes it and then reopens it.
        window.Open();
        _focusedRightPanel = window;
    }
}
