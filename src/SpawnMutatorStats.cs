/*
 * Mutators that change one entity stat, picked by Key, using a generated value. One sets the
 * maximum, and optionally the current and default values and the health reset amount. One adds a
 * continuous effect, and one sets the current value. Each returns silently when the generator or
 * EntityStats is missing, and warns when the stat is absent.
 */
using ParadoxNotion.Design;

using UnityEngine;

/// <summary>
/// Shared base holding the stat key and value generator; subclasses supply ProcessBase.
/// </summary>
public abstract class SpawnMutatorStatSetter :SpawnMutatorBase
{
    public EntityFluidEffectKey Key;
    public IMutatorGenerator<float> Value;

    /// <summary>
    /// Prefixes the key's name when a key is set.
    /// </summary>
    public override string ToString()
    {
        if (Key != null)
            return string.Format("[{0}] {1}", Key.name, base.ToString());

        return base.ToString();
    }
}

[Name("Stats/Set Max Value")]
public class SpawnMutatorStatMaxSetter : SpawnMutatorStatSetter
{
    public bool AlsoSetValue = true;
    public bool AlsoSetResetValue = true;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        if (Value == null)
            return;

        float max = Value.GenerateValue(sourceData, seed);

        EntityStats stats = go.GetComponent<EntityStats>();
        if (!stats)
            return;

        // The "as" cast means a stat that exists but is not a StandardEntityFluidEffect draws the
        // same warning as a missing one.
        StandardEntityFluidEffect entity = stats.GetFluidEffect(Key) as StandardEntityFluidEffect;
        if (entity == null)
        {
            Debug.LogWarning(string.Format("Stat {0} was missing on {1}", Key, go.name), go);
            return;
        }

        // A velocity stat only gets MaxVelocity, so AlsoSetValue has no effect on it.
        if (entity.IsVelocityStat())
        {
            entity.MaxVelocity = max;
        }
        else
        {
            entity.MaxValue = max;

            // Sets both DefaultValue and the current value to the new maximum. For example, max 80
            // leaves the stat at 80 of 80.
            if (AlsoSetValue)
            {
                entity.DefaultValue = max;
                entity.SetValue(max);
            }
        }

        // Applies only when Key is the database Health key. A missing ResetTimer entry logs an
        // error and returns, which also skips the cracked-effect refresh below.
        if (AlsoSetResetValue && Key == RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.Health)
        {
            if(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.ResetTimer == null)
            {
                Debug.LogError("ResetTimer stat missing from db lookup");
                return;
            }
            // The direct cast throws if the reset timer exists but is not a
            // StandardEntityFluidEffect; a null lookup skips the walk.
            StandardEntityFluidEffect resetTimer = (StandardEntityFluidEffect)stats.GetFluidEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.ResetTimer);
            if (resetTimer != null)
            {
                foreach (FluidEventTriggerDefinition eventTrigDef in resetTimer.FluidEventTriggerDefinitions)
                {
                    if (eventTrigDef.StartEvent == null)
                        continue;

                    foreach (EntityEventData eventData in eventTrigDef.StartEvent.Events)
                    {
                        EntityEventDataEntityEffect eff = eventData as EntityEventDataEntityEffect;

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
                            // Only health effects using SetValuePure get the new maximum as their
                            // amount.
                            healthApply.Amount = max;
                        }
                    }

                }
            }
        }

		// This will update the particle clouds that appear when a creature takes damage. Should only exist in server, as the cracked effect checks to see
		// if it's host or not
        {
            // The refresh runs only on the server and only when the object has a
            // CrackedDamageEffect.
            CrackedDamageEffect effect = go.GetComponent<CrackedDamageEffect>();
            if (effect != null && uLink.Network.isServer)
            {
                effect.Invalidate();
            }
        }
    }

}

/// <summary>
/// Adds the generated amount as a continuous effect on the stat. It works on any IEntityFluidEffect
/// and passes this mutator instance as the key.
/// </summary>
[Name("Stats/Add Continuous")]
public class SpawnMutatorStatAddContinuous : SpawnMutatorStatSetter
{
    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        if (Value == null)
            return;

        float add = Value.GenerateValue(sourceData, seed);

        EntityStats stats = go.GetComponent<EntityStats>();
        if (!stats)
            return;

        IEntityFluidEffect entity = stats.GetFluidEffect(Key);
        if (entity == null)
        {
            Debug.LogWarning(string.Format("Stat {0} was missing on {1}", Key, go.name), go);
            return;
        }

        entity.AddContinuousEffect(this, add);
    }
}

/// <summary>
/// Sets the stat's current value, leaving its maximum alone.
/// </summary>
[Name("Stats/Set Value")]
public class SpawnMutatorStatValueSetter : SpawnMutatorStatSetter
{
    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        if (Value == null)
            return;

        float val = Value.GenerateValue(sourceData, seed);

        EntityStats stats = go.GetComponent<EntityStats>();
        if (!stats)
            return;

        StandardEntityFluidEffect entity = stats.GetFluidEffect(Key) as StandardEntityFluidEffect;
        if (entity == null)
        {
            Debug.LogWarning(string.Format("Stat {0} was missing on {1}", Key, go.name), go);
            return;
        }

        // For a velocity stat, the server sets the default velocity and a client sets the velocity
        // directly.
        if (entity.IsVelocityStat())
        {
            if (uLink.Network.isServer)
                entity.SetDefaultVelocity(val);
            else
                entity.SetVelocity(val);
        }
        else
        {
            entity.SetValue(val);
        }
    }
}
