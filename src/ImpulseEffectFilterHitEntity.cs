/*
 * Passes the context to the child only when the hit struck a networked entity.
 */
using UnityEngine;

public class ImpulseEffectFilterHitEntity : ImpulseEffect
{
    public ImpulseEffect ChildEffect;

    public override void Trigger(ImpulseEffectContext context)
    {
        if(context.HitEntity != null && ChildEffect != null)
        {
            ChildEffect.Trigger(context);
        }
    }
}
