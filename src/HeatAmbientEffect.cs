/*
 * Adds a vintage filter to the weapon camera for heat, starting at zero amount. The filter is
 * enabled only while the base class's faded level is active, and its amount follows that level.
 */
using Colorful;
using UnityEngine;

public class HeatAmbientEffect : SmoothFadeAmbientEffect<HeatAmbientEffect>
{
    private VintageFast _vintageFast;
    private Camera _camera;

    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Heat, this);
        
        _camera = Singleton<WeaponCamera>.Instance.Camera;
        
        _vintageFast = _camera.gameObject.AddComponent<VintageFast>();
        _vintageFast.Filter = Vintage.InstragramFilter.Toaster;
        _vintageFast.Amount = 0f;
    }

    protected override void OnLevelDisable()
    {
        _vintageFast.enabled = false;
    }

    protected override void OnLevelEnable()
    {
        _vintageFast.enabled = true;
    }

    protected override void OnUpdateLevelFade(float level)
    {
        // The amount is scaled to three quarters of the level: level 1 gives 0.75, and level 0.4
        // gives 0.3.
        _vintageFast.Amount = level * 0.75f;
    }
}
