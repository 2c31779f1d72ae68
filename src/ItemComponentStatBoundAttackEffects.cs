/*
 * Converts the character's current fluid stat values into flat attack effects while the weapon is
 * equipped. RecalculateStats releases the previous pooled effects, then builds one
 * EntityEffectFluidAddValue per configured entry from its source stat scaled by the entry's
 * multipliers, and asks the attack configuration to recombine its effects. A static flag drops any
 * calls that arrive while a recalculation is running, and server teardown releases the pooled
 * effects and clears the configuration's effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Serializable]
[ParadoxNotion.Design.Name("Effects/Stat Bound Attack Effects")]
public class ItemComponentStatBoundAttackEffects : ItemComponentBase
{
    [AllowDerived]
    public List<StatBoundAttackEffect> Effects = new List<StatBoundAttackEffect>();
    /// <summary>
    /// Static, so the guard is shared by every instance: while any item is recalculating, a call
    /// for another item is dropped, not queued.
    /// </summary>
    static bool IsProcessing = false;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentStatBoundAttackEffects();
        // The new list starts empty, so Clear is a no-op; Clone then shares each effect object,
        // whereas CopyTo runs each one through TryClone.
        item.Effects.Clear();
        for( int i = 0; i < Effects.Count; ++i)
        {
            item.Effects.Add(Effects[i]);
        }
        return item;
    }

    public void CopyTo(ItemComponentStatBoundAttackEffects target)
    {
        var mathcingTarget = target as ItemComponentStatBoundAttackEffects;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentStatBoundAttackEffects");
            return;
        }
        mathcingTarget.Effects.Clear();
        for (int i = 0; i < Effects.Count; ++i)
        {
            mathcingTarget.Effects.Add(Effects[i].TryClone());
        }
    }

    public override void Reset()
    {
        // Guards against a null list so Reset can run on an instance whose Effects were never
        // assigned.
        if (this.Effects != null)
        {
            Effects.Clear();
        }
    }

    public override void WriteFrequent(BitStream stream)
    {

    }

    public override void ReadFrequent(BitStream stream)
    {

    }

    public override void WriteFull(BitStream stream)
    {

    }

    public override void ReadFull(BitStream stream)
    {

    }

    public override void InitEquip(EquipSession session)
    {
    }

    public void RecalculateStats(EquipSession session)
    {
        //Safety here to prevent event loops stat reversions from causing recursive infinite loops of recalculations.
        if (IsProcessing || session.State == EEquipSessionState.Initializing)
        {
            return;
        }

        IsProcessing = true;

        try
        {
            List<IEntityEffect> targetList = session.Handler.RefCache.AttackConfiguration.StatBoundAttackEffects;
            // Old entries go back to the pool before new ones are added, so repeated
            // recalculations do not stack effects.
            ClearExistingItems(targetList);

            for (int i = 0; i < Effects.Count; ++i)
            {
                StatBoundAttackEffect effect = Effects[i];
                // An entry missing a source key, an attack type key or a matching player stat is
                // skipped with a warning; the other entries still apply.
                if (effect.SourceEffectKey == null)
                {
                    Debug.LogWarning("Missing source effect key for bound stat " + session.EffectiveItem.GetNameKey());
                    continue;
                }

                if( effect.SourceEffectKey.AttackTypeKey == null)
                {
                    Debug.LogWarning("Source key on stat bound effect has no attack type key set " + effect.SourceEffectKey.name);
                    continue;
                }

                IEntityFluidEffect sourceEffect = session.Handler.RefCache.Stats.GetFluidEffect(effect.SourceEffectKey);
                if (sourceEffect == null)
                {
                    Debug.LogWarning("Player deson't have stat for bound effect " + effect.SourceEffectKey.name);
                    continue;
                }

                float value = sourceEffect.GetValue();
                value *= effect.PreMultiplier;
                if ( effect.OneOverX)
                {
                    // With source 50, PreMultiplier 2, OneOverX and PostMultiplier 10: 50×2 = 100,
                    // 1/100 = 0.01, then ×10 = 0.1. A zero value here gives infinity rather than
                    // an exception.
                    value = 1f / value;
                }
                value *= effect.PostMultiplier;
                
                // Pooled instances are released by ClearExistingItems on the next recalculation or
                // on server teardown.
                EntityEffectFluidAddValue damageEffect = Singleton<ClassInstancePool>.Instance.GetNewInstance<EntityEffectFluidAddValue>();
                damageEffect.Amount = value;
                damageEffect.Effect = effect.SourceEffectKey.AttackTypeKey;
                targetList.Add(damageEffect);
            }

            // Recombining after the loop lets the attack configuration pick up the whole new list
            // at once.
            session.Handler.RefCache.AttackConfiguration.ReCombineEffects();
        }
        catch (Exception e )
        {
            // Exceptions are logged and swallowed, so a failed recalculation can leave the list
            // partly rebuilt.
            Debug.Log(e.Message + " " + e.StackTrace);
        }
        finally
        {
            // The finally block resets the flag even after an exception, so later recalculations
            // are not blocked forever.
            IsProcessing = false;
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        // Cleanup runs only on server ticks.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
        {
            List<IEntityEffect> targetList = session.Handler.RefCache.AttackConfiguration.StatBoundAttackEffects;
            ClearExistingItems(targetList);

            session.Handler.RefCache.AttackConfiguration.ClearEffects();
        }
    }

    private static void ClearExistingItems(List<IEntityEffect> targetList)
    {
        for (int j = 0; j < targetList.Count; j++)
        {
            IEntityEffect entityEffect = targetList[j];
            // Every entry is cast to EntityEffectFluidAddValue, so the list must hold only
            // instances added by RecalculateStats; any other type throws InvalidCastException.
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit<EntityEffectFluidAddValue>((EntityEffectFluidAddValue)entityEffect);
        }
        targetList.Clear();
    }
}
