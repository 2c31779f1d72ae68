/*
 * Shows a cold overlay image whose alpha follows the base class's faded level. Start registers it
 * as the Cold handler and then deactivates its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColdAmbientEffect : SmoothFadeAmbientEffect<ColdAmbientEffect>
{
    public CanvasRenderer OverlayImage;

    private CCLevelsConfig _levelsConfig;
        
    public void Start()
    {
        _levelsConfig = new CCLevelsConfig();
        _levelsConfig.SetDefault();

        _levelsConfig.outputMaxG = 200f;
        _levelsConfig.inputMinR = 30f;

        OverlayImage.SetAlpha(0f);
        
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Cold, this);
        
        gameObject.SetActive(false);
    }
    
    protected override void OnLevelEnable()
    {
        OverlayImage.gameObject.SetActive(true);
    }

    protected override void OnLevelDisable()
    {
        OverlayImage.gameObject.SetActive(false);
    }

    protected override void OnUpdateLevelFade(float level)
    {
        // Opacity is capped at 30%: level 1 gives alpha 0.3, and level 0.5 gives 0.15.
        OverlayImage.SetAlpha(level * .3f);
    }
}
