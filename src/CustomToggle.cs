/*
 * Toggle whose checkmark graphic, each frame, takes the alpha of its nearest ancestor CanvasGroup
 * when on and zero when off.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript]
public class CustomToggle : Toggle
{
    private CanvasGroup _canvasGroup;

    protected override void OnEnable()
    {
        base.OnEnable();

        _canvasGroup = transform.GetComponentInAncestors<CanvasGroup>();
    }

    void Update () {
        if (_canvasGroup)
        {
            graphic.canvasRenderer.SetAlpha(_canvasGroup.alpha * (isOn ? 1 : 0));
        }
    }
}
