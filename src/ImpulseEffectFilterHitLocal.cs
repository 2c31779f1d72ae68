/*
 * Passes the context to the child only when the hit's local flag equals HitLocal.
 */
using UnityEngine;

public class ImpulseEffectFilterHitLocal : ImpulseEffect
{
    public ImpulseEffect ChildEffect;

    public bool HitLocal = true;

    public override void Trigger(ImpulseEffectContext context)
    {
        if (HitLocal == context.HitLocal && ChildEffect != null)
        {
            ChildEffect.Trigger(context);
        }
    }
}
