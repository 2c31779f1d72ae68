using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;

/// <summary>
/// Allows for trigger of child effects based on impact amount
/// Currently this amount is only calculated against supported weapon entries
/// and doesn't account for modifiers
/// </summary>
public class ImpulseEffectImpactAmountPicker : ImpulseEffect
{
    [ReorderableList]
    public List<ImpulseEffectDistancePair> Items = new List<ImpulseEffectDistancePair>();

    public override void Trigger(ImpulseEffectContext context)
    {
        // First entry with MinValue at or below ImpactPercent wins, so list higher thresholds
        // first.
        for (int i = 0; i < Items.Count; i++)
        {
            ImpulseEffectDistancePair item = Items[i];
            if (item.Effect == null || item.MinValue > context.ImpactPercent)
            {
                continue;
            }

            item.Effect.Trigger(context);
            return;
        }
	}

    public override string ToString()
    {
        return "Impact Amount Picker";
    }
}
