/*
 * Sets a spawned creature's health from two generated values, a maximum and a normalized level. It
 * then offsets the player-to-creature damage stat by two keyed impact multipliers derived from
 * those values. Finally it rewrites the amount of any health "set" action in the reset timer's
 * start events. Both generators are drawn before any component lookup. The target needs
 * EntityStats holding the health, normalized health and player-to-creature damage effects; if any
 * is missing it returns with nothing changed.
 */
using UnityEngine;

using ParadoxNotion.Design;

[Name("AI/Set Health Values")]
public class SpawnMutatorCreatureHealth : SpawnMutatorBase
{

    /// <summary>
    /// Static keys shared by every instance; they identify the two impact multipliers that this
    /// class adds to the damage effect.
    /// </summary>
    static object _damageRatioOffsetKey = new object();
    static object _normalizedOffsetKey = new object();

    /// <summary>
    /// Both generators are required; IsValid rejects the call when either is null.
    /// </summary>
    public IMutatorGenerator<float> MaxHealthValue;
    public IMutatorGenerator<float> NormalizedHealthValue;

    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (!IsValid() || !target)
            return;

        float maxHealth = MaxHealthValue.GenerateValue(sourceData, random);
        float normalizedHealth = NormalizedHealthValue.GenerateValue(sourceData, random);

        EntityStats stats = target.GetComponent<EntityStats>();
        if (!stats)
            return;

        StandardEntityFluidEffect healthEffect = stats.GetFluidEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.Health) as StandardEntityFluidEffect;
        IEntityFluidEffect normalizedHealthEffect = stats.GetFluidEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.NormalizedHealth);
        IEntityFluidEffect playerToCreatureEffect = stats.GetFluidEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.PlayerToCreatureDamageScaled);
        if (healthEffect == null ||
            normalizedHealthEffect == null ||
            playerToCreatureEffect == null)
        {
            return;
        }

        // A velocity-type health stat only gets its MaxVelocity set. Otherwise both the max and
        // the current value are set to the new maximum.
        if (healthEffect.IsVelocityStat())
        {
            healthEffect.MaxVelocity = maxHealth;
        }
        else
        {
            healthEffect.MaxValue = maxHealth;
            healthEffect.SetValue(maxHealth);
        }
        // Each offset added below is its ratio minus one. For example, maxHealth 250 gives 250/100
        // - 1 = 1.5, and normalized 0.5 gives 1/0.5 - 1 = 1. A normalized value of 0 makes the
        // second offset infinite.
        normalizedHealthEffect.SetValue(normalizedHealth);

        // set the max health multiplier for player damage
        float multiplier = maxHealth / 100f;

        // offset
        playerToCreatureEffect.AddImpactMultiplier(_damageRatioOffsetKey, -1f + multiplier, true, true, true);
        // offset to account for the scalar
        playerToCreatureEffect.AddImpactMultiplier(_normalizedOffsetKey, -1f + (1f / normalizedHealth), true, true, true);

        // update reset timer in case health changed
        StandardEntityFluidEffect resetTimer = (StandardEntityFluidEffect)stats.GetFluidEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.ResetTimer);
        // The reset timer is optional. A null lookup skips the walk, but the direct cast above
        // throws if the effect exists and is not a StandardEntityFluidEffect.
        if (resetTimer != null)
        {
            // Visits every trigger definition and every event in its start event, skipping null
            // start events and entries of other types.
            for (int i = 0; i < resetTimer.FluidEventTriggerDefinitions.Count; i++)
            {
                if (resetTimer.FluidEventTriggerDefinitions[i].StartEvent == null)
                    continue;

                for (int k = 0; k < resetTimer.FluidEventTriggerDefinitions[i].StartEvent.Events.Count; k++)
                {
                    EntityEventDataEntityEffect eff = resetTimer.FluidEventTriggerDefinitions[i].StartEvent.Events[k] as EntityEventDataEntityEffect;

                    if (eff == null)
                        continue;

                    if (eff.Type != EEntityFluidEventType.ApplyEntityEffect)
                        continue;

                    EntityEffectFluidBasic healthApply = eff.Effect as EntityEffectFluidBasic;

                    if (healthApply == null)
                        continue;

                    // ensure this is a health Set task
                    if (healthApply.EffectType == RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.Health &&
                        healthApply.ModifierType == EEntityEffectFluidModifierType.SetValuePure)
                    {
                        // Only basic fluid effects that target health with SetValuePure are
                        // changed, so the reset writes the new maximum rather than the old one.
                        healthApply.Amount = maxHealth;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks only the generators; the target and its components are checked separately in
    /// ProcessBase.
    /// </summary>
    bool IsValid()
    {
        if (MaxHealthValue == null ||
            NormalizedHealthValue == null)
        {
            return false;
        }

        return true;

    }
}
