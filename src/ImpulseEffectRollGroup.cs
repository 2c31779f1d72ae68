using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows us to use a roll group for picking which item to invoke
/// </summary>
public class ImpulseEffectRollGroup : ImpulseEffect
{
    public GenericRollGroup<ImpulseEffect> RollGroup = new GenericRollGroup<ImpulseEffect>();

    // Buffered so that GC won't try to cleanup discarded references
    readonly List<ImpulseEffect> _resultBuffer = new List<ImpulseEffect>();

    /// <summary>
    /// Rolls the group and triggers each selected effect
    /// </summary>
    public override void Trigger(ImpulseEffectContext context)
    {
        if(RollGroup == null)
        {
            return;
        }

        // Reused list, so no new allocation per trigger; it must be cleared before each roll.
        _resultBuffer.Clear();
        RollGroup.Roll(_resultBuffer, HurtRandom.Global);

        foreach(var item in _resultBuffer)
        {
            item.Trigger(context);
        }
    }
}
