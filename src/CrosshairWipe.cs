/*
 * Drives a fill image used as a timed progress wipe. SetActive shows it at half fill or clears it.
 * SetVelocity sets how fast Update moves the fill, which is clamped to 0..1. SetTimeout makes
 * Update switch it off after a given number of seconds. SetValue and SetActive cancel any timeout,
 * so SetTimeout has to come after them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairWipe : Singleton<CrosshairWipe>
{
    private Image       _image;
    
    public float        TransitionSpeed = .1f;
    private CanvasGroup _canvasGroup;
    private float       _value;
    private float       _velocity;
    private float       _timer;
    /// <summary>
    /// float.MaxValue means no timeout is pending.
    /// </summary>
    private float       _timeout = float.MaxValue;

    private void Start()
    {
        _image       = GetComponent<Image>();
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        SetActive(false);
    }

    public void Update()
    {
        // Once the timer passes the timeout, the wipe resets to empty with zero velocity.
        if (_timer > _timeout)
        {
            SetActive(false);
            return;
        }
        
        var d = Time.deltaTime;
        _timer += d;
        // Integrates velocity over time. For example, a velocity of 0.5 takes the fill from 0.5 to
        // 1 in one second, where it then stays.
        _value += _velocity * d;
        _value = Mathf.Clamp01(_value);
        _image.fillAmount = _value;
    }

    public void SetValue(float value)
    {
        _value = value;
        _timeout = float.MaxValue;
    }

    public void SetActive(bool value)
    {
        // Active starts at half fill. Inactive empties the fill, drops any timeout and stops
        // motion.
        SetValue(value ? .5f : 0f);
        if (!value)
        {
            _timeout = float.MaxValue;
            _velocity = 0;
        }
    }

    public void SetTimeout(float time)
    {
        // Restarts the timer, so the timeout counts from this call.
        _timer   = 0f;
        _timeout = time;
    }

    public void SetAlpha(float alpha)
    {
        _canvasGroup.alpha = alpha;
    }
    public void SetVelocity(float velocity)
    {
        _velocity = velocity;
    }
}
