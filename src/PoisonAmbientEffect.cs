/*
 * Tints the weapon camera and blends in a poison sound in proportion to the poison level. Awake
 * registers with the manager, gets or adds the color effect switched off, and adds an ambient
 * sound source at weight 0. SetLevel applies the level directly with no fade. OnDestroy removes
 * the sound source if the sound manager still exists.
 */
using Colorful;
using UnityEngine;

public class PoisonAmbientEffect : Singleton<PoisonAmbientEffect>, IAmbientEffect
{
    public ImpulseSoundConfig PoisonConfig;
    public float Strength = 1f;
        
    private Technicolor _technicolor;
    private IAmbientSource _ambientConfig;

    public override void Awake()
    {
        base.Awake();
            
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Poison, this);
            
        _technicolor = Singleton<WeaponCamera>.Instance.gameObject.GetOrAddComponent<Technicolor>();
            
        _technicolor.enabled = false;
        _technicolor.Exposure = 1f;
        _technicolor.Balance = new Vector3(0.35f, 0.62f, 0.35f);

        _ambientConfig = new SimpleAmbientSource("Poison",  EAmbientBlendType.Overlay, 0f ).AddClip(PoisonConfig);
        Singleton<Non3DSoundManager>.Instance.AddAmbientSource(_ambientConfig);
    }

    public void SetLevel(float level)
    {
        _technicolor.Amount = level * Strength;
        _ambientConfig.SetWeight(level);
        // The effect is off at level zero. Level 0.5 with Strength 1 gives Amount 0.5 and sound
        // weight 0.5.
        _technicolor.enabled = !Mathf.Approximately(level, 0f);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if(Singleton<Non3DSoundManager>.HasInstance())
        {
            Singleton<Non3DSoundManager>.Instance.RemoveAmbientSource(_ambientConfig);
        }
    }
}
