/*
 * Keeps one state slot per ambient effect kind and passes level changes to whichever handler has
 * registered for that kind. Handlers register from their own Awake or Start. A level set before a
 * handler registers is stored as TargetLevel but is not passed on. Update eases each Level toward
 * its TargetLevel.
 */
using UnityEngine;

public class AmbientEffectState
{
    public float Level;
    public float TargetLevel;
    public IAmbientEffect EffectHandler;
}

public class AmbientEffectManager : Singleton<AmbientEffectManager>
{
    private readonly AmbientEffectState[] _effectState;

    public AmbientEffectManager()
    {
        // The array is sized by the number of enum values and indexed by casting the enum to int,
        // so the values must run from 0 with no gaps.
        _effectState = new AmbientEffectState[System.Enum.GetValues(typeof(EAmbientEffect)).Length];
        
        for (int i = 0; i < _effectState.Length; i++)
        {
            _effectState[i] = new AmbientEffectState();
        }
    }

    public void SetAmbientEffectLevel(EAmbientEffect effect, float level)
    {
        AmbientEffectState data = _effectState[(int)effect];
        
        data.TargetLevel = level;

        if (data.EffectHandler != null)
        {
            data.EffectHandler.SetLevel(level);
        }
    }

    public void Update()
    {
        for (int i = 0; i < _effectState.Length; i++)
        {
            AmbientEffectState state = _effectState[i];
            // Each frame closes a fraction of 2·deltaTime of the remaining gap. At 60 fps that is
            // about 3.3% per frame, so Level approaches the target without ever landing on it
            // exactly.
            state.Level = Mathf.Lerp(state.Level, state.TargetLevel, 2f * Time.deltaTime);
        }
    }

    public void RegisterEffectHandler(EAmbientEffect effect, IAmbientEffect effectHandler)
    {
        _effectState[(int)effect].EffectHandler = effectHandler;
    }
}
