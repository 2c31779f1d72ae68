/*
 * Applies a list of stat effects to an entity while an item is equipped and removes them when it
 * is unequipped. Both steps run only when the session's execution source is StandardTickServer, so
 * other sources skip apply and remove alike and the two stay paired. Nothing is written to the
 * network streams by this component.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Name("Effects/Passive Equip Effects"), Serializable]
public class ItemComponentEquipPassiveEffects : ItemComponentBase, IItemComponentComparable
{
    [AllowDerived] public List<IEntityEffect> Effects = new List<IEntityEffect>();

    public ItemComponentEquipPassiveEffects() { }

    /// <summary>
    /// Clone and CopyTo both fill the new list with the same effect instances, so copies share
    /// effect objects with this component.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentEquipPassiveEffects clone = new ItemComponentEquipPassiveEffects();
        clone.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            clone.Effects.Add(Effects[i]);
        }
        return clone;
    }

    public void CopyTo(ItemComponentEquipPassiveEffects target)
    {
        ItemComponentEquipPassiveEffects tg = target as ItemComponentEquipPassiveEffects;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentEquipPassiveEffects");
            return;
        }
        tg.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            tg.Effects.Add(Effects[i]);
        }
    }

    public override void Reset()
    {
        // The null check lets Reset run even if the list was never created.
        if (Effects != null)
        Effects.Clear();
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
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            return;
        }
        // Each effect is applied to the handler's stats with no source data and no hitbox.
        for (int i = 0; i < Effects.Count; i++)
        {
            var target = Effects[i];
            target.Apply(session.Handler.RefCache.Stats, EntityEffectSourceData.None, EHitboxItem.None);
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            return;
        }
        for (int i = 0; i < Effects.Count; i++)
        {
            var target = Effects[i];
            // Removal passes the same stats, source data and hitbox arguments that InitEquip used
            // for Apply.
            target.Remove(session.Handler.RefCache.Stats, EntityEffectSourceData.None, EHitboxItem.None);
        }
    }

    public override EToolTipPanel? GetTooltipPanel() { return EToolTipPanel.Modifiers; }
}
