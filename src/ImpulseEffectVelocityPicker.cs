/*
 * Fires the first pair whose minimum speed the impact reaches, comparing squares to avoid a square
 * root. Example: MinVelocity 20 needs a squared speed of at least 400, so an impact at 15 (225)
 * skips it. Pairs without an effect are skipped, and nothing fires when none match.
 */
using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;


/// <summary>
/// Allows for trigger a subeffect based on the velocity of the impact
/// </summary>
public class ImpulseEffectVelocityPair
{
    [AllowDerived]
	public ImpulseEffect Effect;
    public float MinVelocity;
}
public class ImpulseEffectVelocityPicker : ImpulseEffect
{
    [ReorderableList]
    public List<ImpulseEffectVelocityPair> Items = new List<ImpulseEffectVelocityPair>();
	
	public override void Trigger(ImpulseEffectContext context)
	{
        for (int i = 0; i < Items.Count; i++)
        {
            ImpulseEffectVelocityPair item = Items[i];
            if (item.Effect == null || item.MinVelocity*item.MinVelocity > context.Velocity.sqrMagnitude)
            {
                continue;
            }

            item.Effect.Trigger(context);
            return;
        }
	}
}
