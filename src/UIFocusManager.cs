using Rewired;
using UnityEngine;



/// <summary>
/// UIFocusManager handles telling parts of the game where the mouse should be, keyboard, etc.
/// </summary>
public class UIFocusManager : Singleton<UIFocusManager>
{
	/// <summary>
	/// Cached in Awake and toggled every Update to follow UIFocused.
	/// </summary>
	private GameObject _mainUIGameObject;
	private FPSInputController _fpsInputController;
    
    public MainMenuEvents MainMenu { get { return Singleton<MainMenuEvents>.Instance; } }

	public bool MenuFocused { get; private set; }
	/// <summary>
	/// True when any open window has focus and returns true from ShouldLockInput4RealThisTime;
	/// otherwise it follows MenuFocused.
	/// </summary>
	public bool UIFocused
	{
		get
		{
		    for (var i = 0; i < WindowManager.OpenWindows.Count; i++)
		    {
		        var win = WindowManager.OpenWindows[i];
                if (win.HasFocus() && win.ShouldLockInput4RealThisTime())
		            return true;
		    }
		    return MenuFocused;
		}
	}

    /// <summary>
    /// Unlike UIFocused, any open window that locks input counts here, whether it has focus or not.
    /// </summary>
    public bool InputLocked
    {
        get
        {
            if (MenuFocused)
                return true;

            for (int i = 0; i < WindowManager.OpenWindows.Count; i++)
            {
                var win = WindowManager.OpenWindows[i];
                if (win.ShouldLockInput())
                    return true;
            }

            return false;
        }
    }

	/// <summary>
	/// Always false.
	/// </summary>
	public bool KeyboardFocusedInput { get { return false; } }

	public override void Awake()
	{
		_mainUIGameObject = Singleton<UIReferenceTracker>.Instance.gameObject;
	}

    InputBinding _openMenuBinding;
    public void Start()
    {
        MenuFocused = MainMenu.gameObject.activeSelf;
        _openMenuBinding = new InputBinding("Menu", OnMenuAction, Rewired.InputActionEventType.ButtonJustPressed);
        InputUtilites.SetupBinding(_openMenuBinding);
    }

    private void OnMenuAction(InputActionEventData inputActionEventData)
    {
        // While a focused window holds the UI and the main menu is closed, the menu key is
        // ignored.
        if (UIFocused && !MenuFocused) return;
        ToggleMainMenu();
        CloseAllMenuWindows();
    }

    public void ToggleMainMenu()
    {
        // Outside ClientReady and ClientPlaying the menu is forced open, so the key cannot close
        // it.
        if (Singleton<GameManager>.Instance.GameState != EGameState.ClientReady && Singleton<GameManager>.Instance.GameState != EGameState.ClientPlaying)
        {
            MenuFocused = true;
        }
        else
        {
            MenuFocused = !MenuFocused;
        }

        MainMenu.gameObject.SetActive(MenuFocused);
    }

	public void CloseAllMenuWindows()
	{
		WindowManager.GetWindow<ChangeLogWindow>(false).Close();
		WindowManager.GetWindow<OptionsMenu>(false).Close();
		WindowManager.GetWindow<ServerBrowserWindow>(false).Close();
	}

    public void Update()
    {
        LockCursor();

        // The event system and the main UI object are active only while the UI is focused, checked
        // every frame.
        Singleton<EventSystemManager>.Instance.SetActive(UIFocused);
        _mainUIGameObject.SetActive(UIFocused);
    }

    void OnApplicationFocus(bool isFocused)
    {
        //Unity likes to reset the cursor visible state when you alt tab, and at the same time its 
        //manual locking is broken - see bug report 461884. Calling Lock() twice can unbreak it
        //The second call to LockCursor has to be delayed.
        if (isFocused && !Singleton<GameManager>.Instance.NoMouseLock)
        {
            Invoke("DoubleTapCursorLock", 0.0f);
        }
    }

	public void LateUpdate()
	{
        //Reset here, checked during Update to decide force showing for a few frames
		ShowCursor = true;
	}

    private void DoubleTapCursorLock()
    {
        //Changing state to Confined before changing visibility
        //reinitialises internals, it is a workaround for a Unity bug
        if (Screen.fullScreen) Cursor.lockState = CursorLockMode.Confined;
        // Deferred again so the lock runs after the Confined state has taken effect.
        Invoke("LockCursor", 0.0f);
    }

	private void LockCursor()
	{
        if (Singleton<GameManager>.Instance.NoMouseLock)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            // Writes lockState only when it disagrees with focus, so an unchanged state is never
            // reassigned.
            if ((Cursor.lockState == CursorLockMode.Locked) == UIFocused)
            {
                Cursor.lockState = UIFocused ? CursorLockMode.None : CursorLockMode.Locked;
            }
            Cursor.visible = UIFocused && ShowCursor;
        }
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
        // Releases the binding registered in Start.
        InputUtilites.TeardownBinding(_openMenuBinding);
	}

    /// <summary>
    /// Starts false, so the cursor stays hidden during the first Update; LateUpdate sets it back to
    /// true every frame.
    /// </summary>
    public static bool ShowCursor = false;
}
