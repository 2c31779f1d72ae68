/*
 * A data asset that names a fluid stat. It holds the stat's localization key, icon and percentage
 * display flag, a linked attack type key, and a runtime id that is not serialized.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/EntityStats/Entity Fluid Effect Key")]
[SDKScript]
[HurtDBPublish]
public class EntityFluidEffectKey : HurtDataBaseScriptableObject, IRuntimeDBIndexed
{
    [NonSerialized]
    public int FluidEffectKeyId;

    [LocalizationKey]
    public string NameKey;

    public bool ShowAsPercentage = false;

    public EntityFluidEffectKey AttackTypeKey = null;

    public Sprite Icon;

    public void SetId(int Id)
    {
        FluidEffectKeyId = Id;
    }

    public int GetId()
    {
        return FluidEffectKeyId;
    }
}
