/*
 * Makes a warning visible only while the focused player carries the TrappedBinaryEffect. The
 * player is captured when the game enters ClientPlaying, and its EntityStats are looked up on the
 * next Update. From then on the alpha follows HasBinaryEffect each frame.
 */
using UnityEngine;

public class DeathDisconnectWarningText : HurtMonoBehavior
{
    public EntityBinaryEffect TrappedBinaryEffect;

    private GameObject	_focusedPlayer;
    private EntityStats _focusedStats;
    private CanvasGroup _canvasGroup;

    public void Awake()
    {
        var gm = Singleton<GameManager>.Instance;
        gm.OnGameStateChange += OnGameStateChange;

        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPlaying)
        {
            _focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
        }
    }

    private void Update()
    {
        if (_focusedPlayer == null)
        {
            _canvasGroup.alpha = 0f;
            return;
        }
        
        // The frame that fetches the stats stays hidden; checking starts on the following frame.
        if (_focusedStats == null)
        {
            _canvasGroup.alpha = 0f;
             _focusedStats = _focusedPlayer.GetComponent<EntityStats>();
            return;
        }

        _canvasGroup.alpha = _focusedStats.HasBinaryEffect(TrappedBinaryEffect) ? 1 : 0;
    }

    public void OnDestroy()
    {
        // The GameManager may already be gone at destroy time, so the handler is removed only
        // while an instance exists.
        if (Singleton<GameManager>.HasInstance())
        {
            var gm = Singleton<GameManager>.Instance;
            gm.OnGameStateChange -= OnGameStateChange;
        }
    }
}
