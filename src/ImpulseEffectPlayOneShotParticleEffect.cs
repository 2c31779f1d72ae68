/*
 * Hands the prefab, hit position and hit normal to EffectManager as a one-shot effect, and does
 * nothing without a prefab.
 */
using UnityEngine;

public class ImpulseEffectPlayOneShotParticleEffect : ImpulseEffect
{
    public OneShotParticleEffect EffectPrefab;

    public override void Trigger(ImpulseEffectContext context)
    {
        if(EffectPrefab == null)
        {
            return;
        }

        Singleton<EffectManager>.Instance.TriggerOneShot(
            EffectPrefab,
            context.Position,
            context.Normal
        );
    }
}
