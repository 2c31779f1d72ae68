using ParadoxNotion.Design;
using System.Collections.Generic;

/// <summary>
/// Allows for evaluation multiple effects in a single node
/// </summary>
public class ImpulseEffectGroup : ImpulseEffect
{
    [AllowDerived]
    public List<ImpulseEffect> Effects = new List<ImpulseEffect>();

    public override void Trigger(ImpulseEffectContext context)
    {
        if(Effects == null)
        {
            return;
        }

        for(int i = 0; i < Effects.Count; i++)
        {
            var subEffect = Effects[i];
            // A null entry in Effects throws here.
            subEffect.Trigger(context);
        }
    }
}
