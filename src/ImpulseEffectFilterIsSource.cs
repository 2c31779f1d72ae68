/*
 * Passes the context to the child only when the source-local flag equals Source.
 */
using UnityEngine;

public class ImpulseEffectFilterIsSource : ImpulseEffect
{
    public ImpulseEffect ChildEffect;

    public bool Source = true;

    public override void Trigger(ImpulseEffectContext context)
    {
        if (Source == context.SourceLocal && ChildEffect != null)
        {
            ChildEffect.Trigger(context);
        }
    }
}
