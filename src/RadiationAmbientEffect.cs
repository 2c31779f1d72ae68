/*
 * Adds camera noise and Geiger sounds for radiation. Awake adds two ambient sources at weight 0
 * and an analog TV effect that starts off. SetLevel ignores values approximately equal to the last
 * one applied. OnDestroy destroys the camera component and removes both sources if the sound
 * manager still exists.
 */
using Colorful;
using UnityEngine;

public class RadiationAmbientEffect : Singleton<RadiationAmbientEffect>, IAmbientEffect
{
    public float Strength = .4f;
    public ImpulseSoundConfig HalfGeigerConfig;
    public ImpulseSoundConfig FullGeigerConfig;

    /// <summary>
    /// Holds the last applied level, starting at 0, so an initial zero level changes nothing.
    /// </summary>
    private float _level;
    
    private IAmbientSource _ambientConfig;
    private IAmbientSource _ambientConfigFull;

    private AnalogTV _analogTv;
    private Camera _camera;

    public override void Awake()
    {
        base.Awake();
        
        _camera = Singleton<WeaponCamera>.Instance.Camera;
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Radiation, this);
        
        _ambientConfig = new SimpleAmbientSource("RadiationHalf", EAmbientBlendType.Overlay, 0f).AddClip(HalfGeigerConfig);
        Singleton<Non3DSoundManager>.Instance.AddAmbientSource(_ambientConfig);
        
        _ambientConfigFull = new SimpleAmbientSource("RadiationFull", EAmbientBlendType.Overlay, 0f).AddClip(FullGeigerConfig);
        Singleton<Non3DSoundManager>.Instance.AddAmbientSource(_ambientConfigFull);

        _analogTv = _camera.gameObject.AddComponent<AnalogTV>();
        _analogTv.NoiseIntensity = 0f;
        _analogTv.enabled = false;
        _analogTv.ScanlinesIntensity = 4f;
        _analogTv.Distortion = 0f;
        _analogTv.CubicDistortion = 0f;
        _analogTv.Scale = 1f;
        _analogTv.ScanlinesCount = 350;
        _analogTv.ScanlinesIntensity = 10;
    }

    public void SetLevel(float level)
    {
        if (!Mathf.Approximately(level, _level))
        {
            // Only one sound plays at a time. Level 0.7 plays the full source, 0.3 plays the half
            // source, and 0.05 is silent, though the visual noise is still enabled.
            if (level > .5f)
            {
                _ambientConfigFull.SetWeight(1f);
                _ambientConfig.SetWeight(0f);
            }
            else if (level > .1f)
            {
                _ambientConfigFull.SetWeight(0f);
                _ambientConfig.SetWeight(1f);
            }
            else
            {
                _ambientConfig.SetWeight(0f);
                _ambientConfigFull.SetWeight(0f);
            }
                
            _level = level;
            
            _analogTv.enabled = !Mathf.Approximately(level, 0f);
            // Noise is the level times Strength: with Strength 0.4, level 1 gives 0.4 and level
            // 0.5 gives 0.2.
            _analogTv.NoiseIntensity = level * Strength;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
            
        Destroy(_analogTv);

        if(Singleton<Non3DSoundManager>.HasInstance())
        {
            Singleton<Non3DSoundManager>.Instance.RemoveAmbientSource(_ambientConfig);
            Singleton<Non3DSoundManager>.Instance.RemoveAmbientSource(_ambientConfigFull);
        }
    }
}
