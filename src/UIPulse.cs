/*
 * Fades a CanvasGroup using AlphaCurve over PulseTime seconds after each Pulse call, and keeps
 * alpha at 0 once the countdown is below zero. For example, with PulseTime 1, a quarter second
 * after Pulse the curve is read at 0.25.
 */
using UnityEngine;

[SDKScript(NoMethods = false)]
public class UIPulse : MonoBehaviour
{
    private CanvasGroup _canvasGroup;
    private float _pulseTime;

    public AnimationCurve AlphaCurve = AnimationCurve.Linear(1f, 1f, 1f, 0f);
    public float PulseTime = 1f;

    public void Awake()
    {
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
    }

    /// <summary>
    /// Restarts the countdown, so pulsing mid-fade starts over.
    /// </summary>
    public void Pulse()
    {
        _pulseTime = PulseTime;
    }

    void Update()
    {
        if (_pulseTime < 0)
        {
            _canvasGroup.alpha = 0;
        }
        else
        {
            _pulseTime -= Time.deltaTime;
            _canvasGroup.alpha = AlphaCurve.Evaluate(1 - _pulseTime/PulseTime);
        }
    }
}
