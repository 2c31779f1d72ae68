/*
 * CCLevelsConfig stores, for each of the L, R, G and B channels, an input min, max and gamma plus
 * an output min and max. Apply copies them into a Colorful.Levels effect as Vector3 (min, max,
 * gamma) and Vector2 (min, max) values, and Read copies them back the same way.
 * LevelsEffectIntegrator blends a current config from a source to a target over LerpTime seconds.
 * AddValues starts a blend toward a given config, and Remove blends back to the defaults.
 */
using System;
using UnityEngine;

[Serializable]
public struct CCLevelsConfig
{
    public float inputMinL, inputMaxL, inputGammaL;
    public float inputMinR, inputMaxR, inputGammaR;
    public float inputMinG, inputMaxG, inputGammaG;
    public float inputMinB, inputMaxB, inputGammaB;

    public float outputMinL, outputMaxL;
    public float outputMinR, outputMaxR;
    public float outputMinG, outputMaxG;
    public float outputMinB, outputMaxB;
    
    /// <summary>
    /// Defaults are the identity levels: inputs and outputs span 0 to 255 with gamma 1.
    /// </summary>
    public void SetDefault()
    {
        inputMinL = 0F;inputMaxL = 255F;inputGammaL = 1F;
        inputMinR = 0F;inputMaxR = 255F;inputGammaR = 1F;
        inputMinG = 0F;inputMaxG = 255F;inputGammaG = 1F;
        inputMinB = 0F;inputMaxB = 255F;inputGammaB = 1F;

        outputMinL = 0F;outputMaxL = 255F;
        outputMinR = 0F;outputMaxR = 255F;
        outputMinG = 0F;outputMaxG = 255F;
        outputMinB = 0F;outputMaxB = 255F;
    }

    /// <summary>
    /// Each field is interpolated on its own; value is clamped first, so 1.5 gives the target and
    /// -1 gives the source. For example, inputMaxL going from 255 to 200 with value 0.5 gives
    /// 227.5.
    /// </summary>
    public static CCLevelsConfig Lerp(CCLevelsConfig from, CCLevelsConfig to, float value)
    {
        value = Mathf.Clamp01(value);

        CCLevelsConfig config;
        config.inputMinL = Mathf.Lerp(from.inputMinL, to.inputMinL, value);
        config.inputMaxL = Mathf.Lerp(from.inputMaxL, to.inputMaxL, value);
        config.inputGammaL = Mathf.Lerp(from.inputGammaL, to.inputGammaL, value);
        config.inputMinR = Mathf.Lerp(from.inputMinR, to.inputMinR, value);
        config.inputMaxR = Mathf.Lerp(from.inputMaxR, to.inputMaxR, value);
        config.inputGammaR = Mathf.Lerp(from.inputGammaR, to.inputGammaR, value);
        config.inputMinG = Mathf.Lerp(from.inputMinG, to.inputMinG, value);
        config.inputMaxG = Mathf.Lerp(from.inputMaxG, to.inputMaxG, value);
        config.inputGammaG = Mathf.Lerp(from.inputGammaG, to.inputGammaG, value);
        config.inputMinB = Mathf.Lerp(from.inputMinB, to.inputMinB, value);
        config.inputMaxB = Mathf.Lerp(from.inputMaxB, to.inputMaxB, value);
        config.inputGammaB = Mathf.Lerp(from.inputGammaB, to.inputGammaB, value);

        config.outputMinL = Mathf.Lerp(from.outputMinL, to.outputMinL, value);
        config.outputMaxL = Mathf.Lerp(from.outputMaxL, to.outputMaxL, value);
        config.outputMinR = Mathf.Lerp(from.outputMinR, to.outputMinR, value);
        config.outputMaxR = Mathf.Lerp(from.outputMaxR, to.outputMaxR, value);
        config.outputMinG = Mathf.Lerp(from.outputMinG, to.outputMinG, value);
        config.outputMaxG = Mathf.Lerp(from.outputMaxG, to.outputMaxG, value);
        config.outputMinB = Mathf.Lerp(from.outputMinB, to.outputMinB, value);
        config.outputMaxB = Mathf.Lerp(from.outputMaxB, to.outputMaxB, value);

        return config;
    }

    public void Apply(Colorful.Levels effect)
    {
        effect.InputL = new Vector3(inputMinL, inputMaxL, inputGammaL);
        effect.InputR = new Vector3(inputMinR, inputMaxR, inputGammaR);
        effect.InputG = new Vector3(inputMinG, inputMaxG, inputGammaG);
        effect.InputB = new Vector3(inputMinB, inputMaxB, inputGammaB);

        effect.OutputL = new Vector2(outputMinL, outputMaxL);
        effect.OutputR = new Vector2(outputMinR, outputMaxR);
        effect.OutputG = new Vector2(outputMinG, outputMaxG);
        effect.OutputB = new Vector2(outputMinB, outputMaxB);
    }

    public void Read(Colorful.Levels effect)
    {
        inputMinL = effect.InputL.x;
        inputMaxL = effect.InputL.y;
        inputGammaL = effect.InputL.z;
        inputMinR = effect.InputR.x;
        inputMaxR = effect.InputR.y;
        inputGammaR = effect.InputR.z;
        inputMinG = effect.InputG.x;
        inputMaxG = effect.InputG.y;
        inputGammaG = effect.InputG.z;
        inputMinB = effect.InputB.x;
        inputMaxB = effect.InputB.y;
        inputGammaB = effect.InputB.z;

        outputMinL = effect.OutputL.x;
        outputMaxL = effect.OutputL.y;
        outputMinR = effect.OutputR.x;
        outputMaxR = effect.OutputR.y;
        outputMinG = effect.OutputG.x;
        outputMaxG = effect.OutputG.y;
        outputMinB = effect.OutputB.x;
        outputMaxB = effect.OutputB.y;
    }
}

public class LevelsEffectIntegrator : Singleton<LevelsEffectIntegrator>
{
    public float LerpTime = 3F;

    private float _lerpTimeStart;
    private CCLevelsConfig _sourceState;
    private CCLevelsConfig _targetState;
    private CCLevelsConfig _currentState;
    private CCLevelsConfig _originalState;
    private bool _isActive;

    public void Start()
    {
        // new CCLevelsConfig() starts all fields at zero, so SetDefault is needed for the 0 to 255
        // identity values.
        _originalState = new CCLevelsConfig();
        _originalState.SetDefault();
        _currentState = _originalState;
        _sourceState = _originalState;
        _targetState = _originalState;
    }

    public void AddValues(CCLevelsConfig config)
    {
        // Starting from the current state rather than the old target lets a blend that is
        // interrupted halfway carry on from where it reached, with no jump.
        _sourceState = _currentState;
        _targetState = config;
        _lerpTimeStart = Time.time;
        _isActive = true;
    }

    public void Remove()
    {
        // Only undoes a config applied by AddValues, so repeated calls don't restart the blend
        // back to defaults.
        if (!_isActive)
        {
            return;
        }
        _targetState = _originalState;
        _sourceState = _currentState;
        _lerpTimeStart = Time.time;
        _isActive = false;
    }

    public void Update()
    {
        float current = Time.time;
        // Recomputes only during the blend window plus 0.1 s; InverseLerp clamps to 1, so the
        // extra margin makes sure a frame lands exactly on the target. With LerpTime 3 and a start
        // at 10, time 11.5 gives 0.5; after 13.1 the state stays at the target.
        if (_lerpTimeStart + LerpTime + 0.1F > current)
        {
            _currentState = CCLevelsConfig.Lerp(_sourceState, _targetState, Mathf.InverseLerp(_lerpTimeStart, _lerpTimeStart + LerpTime, current));
        }
    }
}
