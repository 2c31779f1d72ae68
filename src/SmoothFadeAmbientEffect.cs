/*
 * Generic base for ambient effects that fade. SetLevel records a target and calls OnLevelEnable
 * when a positive target arrives while disabled. Update lerps _level toward the target, calling
 * OnUpdateLevelFade each frame and OnLevelDisable once when the level reaches 0.001 or below. T is
 * the subclass itself, so each subclass gets its own singleton.
 */
using UnityEngine;

public class SmoothFadeAmbientEffect<T> : Singleton<T>, IAmbientEffect where T: SmoothFadeAmbientEffect<T>
{
    public float FadeSpeed = 1f;
        
    protected float _level;
    protected float _targetLevel;
    
    protected bool Enabled;

    public virtual void SetLevel(float level)
    {
        // A repeated target is ignored, so the enable hook does not fire twice for the same value.
        if (!Mathf.Approximately(level, _targetLevel))
        {
            if (level > 0 && !Enabled)
            {
                Enabled = true;
                OnLevelEnable();
            }
            
            OnSetLevel(level);
            _targetLevel = level;
        }
    }

    protected virtual void OnSetLevel(float level)
    {
    }

    protected virtual void OnUpdateLevelFade(float level)
    {
    }

    protected virtual void OnLevelDisable()
    {
    }

    protected virtual void OnLevelEnable()
    {
    }

    public virtual void Update()
    {
        if (Enabled)
        {
            // With FadeSpeed 1 at 60 fps, each frame closes about 1.7% of the gap.
            _level = Mathf.Lerp(_level, _targetLevel, FadeSpeed * Time.deltaTime);

            // A very small target can trip this at once. Target 0.05 from 0 gives about 0.0008
            // after the first frame, which disables the effect immediately.
            if (_level <= .001f)
            {
                Enabled = false;
                OnLevelDisable();
            }
            else
            {
                OnUpdateLevelFade(_level);
            }
        }
    }
}
