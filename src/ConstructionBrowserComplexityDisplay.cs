/*
 * Shows how much of one build-cost limit the structure cell at the player's position has used, as
 * a slider that eases toward the ratio and shifts from GoodColor to BadColor in its top quarter.
 * Think runs every frame. It places the panel under the browser window's first child, or at a
 * fixed corner when that child is inactive. It then looks up the structure manager at the player's
 * position, recomputes the target ratio and eases the slider. The player reference comes from
 * game-state changes, subscribed in InitialiseInternal and unsubscribed in OnDestroy.
 */
using uLink;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConstructionBrowserComplexityDisplay : SimpleWindow<ConstructionBrowserComplexityDisplay>
{

    public Color BadColor;
    public Color GoodColor;
    public EStructureCostType CurrentType;

    public const float ShowThreshold = 0.50f;

    public Slider Slider;
    private Image _sliderBackground;
    /// <summary>
    /// Used fraction of the limit for CurrentType, set by SetCurrentStructureManager; 0 when there
    /// is no structure manager.
    /// </summary>
    private float _targetValue;

    private RectTransform _hangRect;
    private RectTransform _rectTransform;
    private PlayerConstructionManager _player;

    protected override void InitialiseInternal()
    {
        _rectTransform = GetComponent<RectTransform>();
        _sliderBackground = Slider.fillRect.GetComponent<Image>();
        _sliderBackground.color = GoodColor;

        var instance = Singleton<GameManager>.Instance;

        instance.OnGameStateChange += OnGameStateChange;
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        // Closes on every state change; _player is kept only in ClientPlaying, so outside that
        // state Think stops before touching the slider.
        Close();

        if (newState == EGameState.ClientPlaying)
        {
            _player = GameManagerUtilities.PlayerComponent<PlayerConstructionManager>();
        }
        else
        {
            _player = null;
        }
    }

    public override void Think()
    {
        // The first Think only caches the browser window's first child and returns, so positioning
        // starts on the next frame.
        if (_hangRect == null)
        {
            var window = WindowManager.GetWindow<ConstructionBrowserWindow>();
            _hangRect = (window.transform.GetChild(0) as RectTransform);
            return;
        }

        if (_hangRect.gameObject.activeInHierarchy)
        {
            // Hangs the panel directly below the cached rect, e.g. a rect at (0,-16) with height
            // 200 puts this panel at (0,-216).
            _rectTransform.anchoredPosition = _hangRect.anchoredPosition - new Vector2(0, _hangRect.rect.height);
        }
        else
        {
            _rectTransform.anchoredPosition = new Vector2(16, -16);
        }

        if (_player == null)
            return;

        var structureManager = ConstructionManager.Instance.GetStructureCellManager(_player.transform.position);

        SetCurrentStructureManager(structureManager);

        // Moves a fraction deltaTime*10 of the remaining gap per frame, about 0.17 of it at 60
        // frames per second.
        Slider.SetValue(Mathf.Lerp(Slider.value, _targetValue, Time.deltaTime * 10));

        // The colour stays GoodColor up to 0.75, then blends over the last quarter: at 0.875,
        // (0.875-0.75)*4 = 0.5 gives a half blend, and from 1.0 it is fully BadColor.
        _sliderBackground.color = Color.Lerp(GoodColor, BadColor, Mathf.Clamp01(Slider.value - .75f) * 4);
    }

    public void SetCostType(EStructureCostType type)
    {
        CurrentType = type;
    }

    public override bool HasFocus()
    {
        return false;
    }

    public void SetCurrentStructureManager(StructureManager currentStructureManager)
    {
        if (currentStructureManager == null)
        {
            _targetValue = 0;
            return;
        }

        var current = currentStructureManager.GetBuildLimitCost(CurrentType);
        var max = ConstructionManager.StructureCostLimits[CurrentType];

        // The float cast gives a fractional ratio, e.g. 300 of a 400 limit gives 0.75.
        var targetValue = current / (float)max;

        _targetValue = targetValue;
    }

    public void OnDestroy()
    {
        // Unsubscribes only while a GameManager instance still exists.
        if (Singleton<GameManager>.HasInstance())
        {
            var instance = Singleton<GameManager>.Instance;

            instance.OnGameStateChange -= OnGameStateChange;
        }
    }
}
