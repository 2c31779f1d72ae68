using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;


/// <summary>
/// Allows for an object to trigger a different response for each material it hits
/// Default is always played if no matching entries are found
/// </summary>
public class ImpulseEffectMaterialPair
{
    [AllowDerived]
    public ImpulseEffect Effect;
    public List<EMaterialType> Materials = new List<EMaterialType>();
}
public class ImpulseEffectMaterialPicker : ImpulseEffect
{
    public ImpulseEffect DefaultEffect;

    [ReorderableList]
    public List<ImpulseEffectMaterialPair> Items = new List<ImpulseEffectMaterialPair>();

	public override void Trigger(ImpulseEffectContext context)
	{
        // First entry whose materials include the hit material wins, otherwise DefaultEffect.
        for (int i = 0; i < Items.Count; i++)
        {
            ImpulseEffectMaterialPair item = Items[i];
            if (item.Effect == null || !item.Materials.Contains(context.MaterialHit))
            {
                continue;
            }

            item.Effect.Trigger(context);
            return;
        }

        if(DefaultEffect != null)
        {
            DefaultEffect.Trigger(context);
        }
	}
}
