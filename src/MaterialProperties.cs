/*
 * Data asset for a surface material: a display name, the sounds for bullet, arrow and footstep
 * impacts, a hit effect key and a legacy material type.
 */
using UnityEngine;

public class MaterialProperties : HurtDataBaseScriptableObject
{
    public string Name = "Unknown Material";

    public ImpulseSoundConfig BulletImpactSound;

    public ImpulseSoundConfig ArrowImpactSound;

    public ImpulseSoundConfig FootstepSound;

    public EntityFluidEffectKey GoodHitEffect;

    public EMaterialType LegacyMaterial;
}
