/// <summary>
/// Blends the weapon camera's color grading effect by the inverse of the faded health level. It
/// registers as the Health handler and enables the effect only while the level is active.
/// BlendAmount is set to one minus the level, so level 0.25 gives 0.75.
/// </summary>
public class HealthAmbientEffect : SmoothFadeAmbientEffect<HealthAmbientEffect>, IAmbientEffect
{
    private AmplifyColorEffect _lutEffect;

    public override void Awake()
    {
        base.Awake();
        
        _lutEffect = Singleton<WeaponCamera>.Instance.Camera.GetComponent<AmplifyColorEffect>();
    }
    
    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Health, this);
    }

    protected override void OnUpdateLevelFade(float level)
    {
        _lutEffect.BlendAmount = (1f - level);
    }

    protected override void OnLevelDisable()
    {
        _lutEffect.enabled = false;
    }

    protected override void OnLevelEnable()
    {
        _lutEffect.enabled = true;
    }
}
