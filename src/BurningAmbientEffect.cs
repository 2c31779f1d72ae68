/*
 * Flashes a contrast effect on the weapon camera while burning. SetLevel picks a contrast target,
 * _floor. The first full-level call sets 100, later full-level calls set 15, and levels at or
 * below 0.25 set 0. Update steps the contrast toward that target and turns the filter off below 1.
 */
using Colorful;
using UnityEngine;

public class BurningAmbientEffect : HurtMonoBehavior, IAmbientEffect
{
    public float FadeSpeed = 1;
    
    private BrightnessContrastGamma _bcgEffect;
    private Camera _camera;

    private bool _hasFlashedHeat;
    private float _floor;

    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Burning, this);
        
        _camera = Singleton<WeaponCamera>.Instance.Camera;
        _bcgEffect = _camera.gameObject.AddComponent<BrightnessContrastGamma>();
        
        _bcgEffect.ContrastCoeff = new Vector3(0f, 0.5f, 0.5f);
    }

    public void SetLevel(float level)
    {
        if (Mathf.Approximately(level, 1f))
        {
            // Any level other than full re-arms the flash. Levels between 0.25 and 1 keep the
            // previous floor.
            if (!_hasFlashedHeat)
            {
                _floor = 100;
                _hasFlashedHeat = true;
            }
            else
            {
                _floor = 15;
            }
        }
        else
        {
            _hasFlashedHeat = false;
        }

        if (level <= .25f)
        {
            _floor = 0;
        }
    }

    private void Update()
    {
        // Unity's overloaded bool check is false once the added component is destroyed, so this
        // behaviour stops updating.
        if (!_bcgEffect)
        {
            enabled = false;
            return;
        }
        
        // The step is per frame and is not scaled by deltaTime. With FadeSpeed 1, falling from 100
        // to 15 takes 85 frames.
        _bcgEffect.Contrast = Mathf.MoveTowards(_bcgEffect.Contrast, _floor, FadeSpeed);
        _bcgEffect.enabled = _bcgEffect.Contrast >= 1;
    }
}
