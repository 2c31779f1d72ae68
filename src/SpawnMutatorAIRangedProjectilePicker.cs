/*
 * Mutator that copies a projectile configuration, launch position, inaccuracy range and X velocity
 * target onto a spawned object's RangedCreatureAttackBehavior. Nothing changes when Projectile is
 * unset or the object lacks that behaviour. The values are copied as they are, with no random or
 * level-based variation.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("AI/Ranged Projectile Picker")]
public class SpawnMutatorAIRangedProjectilePicker : SpawnMutatorBase
{
    public ProjectileConfiguration Projectile;
    public Vector3 LaunchPosition;
    public float InaccuracyRange = 1;
    public float XVelocityTarget = 30;

    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Projectile == null)
        {
            return;
        }
        RangedCreatureAttackBehavior raab = target.GetComponent<RangedCreatureAttackBehavior>();
        if (raab != null)
        {
            raab.ProjectileSettings = Projectile;
            raab.LaunchPosition = LaunchPosition;
            raab.InaccuracyRange = InaccuracyRange;
            raab.XVelocityTarget = XVelocityTarget;
        }
    }
}
