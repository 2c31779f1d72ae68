/*
 * Plays the sound config at the hit position, forced to 2D when the hit is local and
 * Force2DIfLocal is set, or when the source is local and Force2DIfSource is set.
 */
using UnityEngine;

public class ImpulseEffectPlaySoundGroup : ImpulseEffect
{
    public ImpulseSoundConfig SoundConfig;

    public bool Force2DIfLocal;
    public bool Force2DIfSource;

    public override void Trigger(ImpulseEffectContext context)
    {
        if(SoundConfig == null)
        {
            return;
        }

        Singleton<AudioManager>.Instance.Play(SoundConfig, 
            context.Position,
            (context.HitLocal && Force2DIfLocal) || (Force2DIfSource && context.SourceLocal),
            null,
            -1
        );
    }
}
