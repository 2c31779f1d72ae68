/*
 * Fires the effect of the first pair whose minimum distance the camera has reached, compared in
 * squared units. Example: MinValue 10 gives 100, so a camera 8 units away (64) skips that pair.
 * Pairs without an effect are skipped, and when none match nothing fires. The impact amount picker
 * reuses this pair type.
 */
using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;


public class ImpulseEffectDistancePair
{
    [AllowDerived]
    public ImpulseEffect Effect;
    public float MinValue;
}

/// <summary>
/// Allows for trigger a subeffect based on the player distance from the projectile
/// </summary>
public class ImpulseEffectDistancePicker : ImpulseEffect
{
    [ReorderableList]
    public List<ImpulseEffectDistancePair> Items = new List<ImpulseEffectDistancePair>();
	
	public override void Trigger(ImpulseEffectContext context)
	{
        float distance = (context.Position - Singleton<CameraManager>.Instance.transform.position).sqrMagnitude;

        for (int i = 0; i < Items.Count; i++)
        {
            ImpulseEffectDistancePair item = Items[i];
            if (item.Effect == null || item.MinValue*item.MinValue > distance)
            {
                continue;
            }
        
            item.Effect.Trigger(context);
            return;
        }
	}
}
