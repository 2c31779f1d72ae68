/*
 * Abstract base for the spawn screen window, with the reading of server spawn data left to
 * subclasses. On Awake it zeroes its anchored position and size delta and subscribes to game
 * reset, which destroys it. Every open hides the world camera, stat bars, prompt and menu windows,
 * and closing turns the camera back on. The static helpers open the registered window through
 * WindowManager.
 */
using UnityEngine;

public abstract class SpawnWindowBase : SimpleWindow<SpawnWindowBase>
{
    protected bool HasOpened;
    
    protected override void Awake()
    {
        base.Awake();
        
        RectTransform.anchoredPosition = Vector2.zero;
        RectTransform.sizeDelta = Vector2.zero;

        Singleton<GameManager>.Instance.OnGameReset += OnGameReset;
    }

    private void OnGameReset()
    {
        // Unsubscribes itself so the handler runs at most once per window.
        Singleton<GameManager>.Instance.OnGameReset -= OnGameReset;
        
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public abstract void ReadFromServerStream(uLink.BitStream stream);

    protected override void OnOpen()
    {
        // HasOpened ensures GameState becomes ClientReady only on the first open, not on each
        // respawn.
        if (HasOpened == false)
        {
            HasOpened = true;
            Singleton<GameManager>.Instance.GameState = EGameState.ClientReady;
        }

        if (Singleton<UIFocusManager>.Instance.MenuFocused)
        {
            Singleton<UIFocusManager>.Instance.ToggleMainMenu();
        }

        Singleton<WorldCamera>.Instance.Camera.enabled = false;
        Singleton<StatBarManager>.Instance.HideAllBars();
        Singleton<PromptPanel>.Instance.State = PromptPanel.PromptState.Hidden;
        Singleton<UIFocusManager>.Instance.CloseAllMenuWindows();
    }

    public static void OpenFromRespawn()
    {
        var window = WindowManager.GetWindow<SpawnWindowBase>();

        window.Open();
    }
    
    /// <summary>
    /// Returns quietly when no spawn window is registered.
    /// </summary>
    public static void InitialOpen(PlayerMeshSetup customisation)
    {
        var window = WindowManager.GetWindow<SpawnWindowBase>();
        if (window == null)
        {
            return;
        }
        
        window.Open();
    }
    

    protected override void OnClose()
    {
        Singleton<WorldCamera>.Instance.Camera.enabled = true;
    }
}
