using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;


/// <summary>
/// Allows for an object to trigger a different response for each hitbox it hits
/// Default is always played if no matching entries are found
/// </summary>
public class ImpulseEffectHitboxPair
{
    [AllowDerived]
    public ImpulseEffect Effect;
    public EHitboxItem Hitbox;
}
public class ImpulseEffectHitboxPicker : ImpulseEffect
{
    public ImpulseEffect DefaultEffect;

    [ReorderableList]
    public List<ImpulseEffectHitboxPair> Items = new List<ImpulseEffectHitboxPair>();

    public override void Trigger(ImpulseEffectContext context)
    {
        // First matching non-null entry wins; DefaultEffect only runs when none matched.
        for (int i = 0; i < Items.Count; i++)
        {
            ImpulseEffectHitboxPair item = Items[i];
            if (item.Effect == null || item.Hitbox != context.Hitbox)
            {
                continue;
            }

            item.Effect.Trigger(context);
            return;
        }

        if (DefaultEffect != null)
        {
            DefaultEffect.Trigger(context);
        }
    }
}
