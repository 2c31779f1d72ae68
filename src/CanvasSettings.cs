/*
 * Keeps child Canvases and an optional CanvasGroup in step with shared settings. Awake points each
 * Canvas at Camera.main once and subscribes to OptionsManager so pixelPerfect follows the options,
 * Update hides or shows the group from the static DisableUI flag, and OnDestroy unsubscribes.
 */
using UnityEngine;

/// <summary>
/// CanvasSettings assures the canvas is using the right worldCamera so world space UIs work properly
/// </summary>
public class CanvasSettings : HurtMonoBehavior
{
    private Canvas[] _canvases;
    /// <summary>
    /// Because this is static, one assignment hides every CanvasSettings group that lacks
    /// IgnoreDisable on its next Update.
    /// </summary>
    public static bool DisableUI;
    public bool IgnoreDisable;

	public void Awake ()
	{
		_canvases = GetComponentsInChildren<Canvas>();

        _canvasGroup = GetComponent<CanvasGroup>();

	    Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);

        if (_canvases != null)
        {
            foreach (Canvas canvas in _canvases)
            {
                canvas.worldCamera = Camera.main;
            }
        }
	}

    private void OnOptionsInvalidated(OptionsConfiguration config)
    {
        for (int i = 0; i < _canvases.Length; i++)
        {
            _canvases[i].pixelPerfect = config.PixelPerfectCanvas;
        }
    }

    private CanvasGroup _canvasGroup;
    public void Update()
    {
        if (IgnoreDisable) return;

        if (DisableUI && _canvasGroup)
        {
            _canvasGroup.alpha = 0;
        }
        else if (_canvasGroup)
        {
            _canvasGroup.alpha = 1;
        }
    }

    void OnDestroy()
    {
        // The HasInstance check comes first so that teardown does not need the manager to still
        // exist.
        if (Singleton<OptionsManager>.HasInstance())
            Singleton<OptionsManager>.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
    }
}
