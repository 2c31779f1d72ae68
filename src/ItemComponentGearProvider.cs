/*
 * Applies stat effects to an entity while an item is worn as gear and removes them on teardown.
 * Both steps run only on StandardTickServer and skip visual overrides and vanity items. Each
 * effect gets a source key before Apply or Remove: the effect itself when the effective item
 * reports this component as unique, otherwise the gear session. Teardown recomputes the key the
 * same way, so Remove carries the key Apply used as long as uniqueness and the session object are
 * the same.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;

[Serializable]
public class ItemComponentGearProvider : ItemComponentBase, IItemComponentComparable
{
    [AllowDerived] public List<IEntityEffect> Effects = new List<IEntityEffect>();

    public ItemComponentGearProvider() { }

    /// <summary>
    /// Clone and CopyTo fill the new list with the same effect instances, so copies share effect
    /// objects.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentGearProvider clone = new ItemComponentGearProvider();
        clone.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++)
        {
            clone.Effects.Add(Effects[i]);
        }
        return clone;
    }

    public void CopyTo(ItemComponentGearProvider target)
    {
        ItemComponentGearProvider tg = target as ItemComponentGearProvider;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentGearProvider");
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
    public override void InitGear(GearSession session)
    {
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer) return;
        if (session.IsVisualOverride() || session.EffectiveItem.IsVanity()) return; // If this is a variant, ignore the effects
        // Uniqueness is read once per call and decides the source key for every effect in the
        // loop.
        bool unique = session.EffectiveItem.IsComponentUnique(this);
        for (int i = 0; i < Effects.Count; i++)
        {
            IEntityEffect effect = Effects[i];
            // Null entries are logged and skipped here; teardown skips them without logging.
            if (effect == null)
            {
                Debug.LogWarning("Empty effect on item " + session.RootItem.GetNameKey());
                continue;
            }
            // For example, a non-unique component keys each effect by this session, so two gear
            // sessions applying the same effect set different keys, while a unique one keys it by
            // the effect object.
            object sourceData = unique ? (object)effect : session;
            effect.SetSourceKey(sourceData);
            effect.Apply(session.Handler.RefCache.Stats, EntityEffectSourceData.None, EHitboxItem.None);
        }
    }

    public override void TeardownGear(GearSession session)
    {
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer) return;
        // This check matches the one in init, so Remove only runs on effects that were applied.
        if (session.IsVisualOverride() || session.EffectiveItem.IsVanity()) return; // If this is a variant, ignore the effects
        bool unique = session.EffectiveItem.IsComponentUnique(this);
        for (int i = 0; i < Effects.Count; i++)
        {
            IEntityEffect effect = Effects[i];
            if (effect == null)
            {
                continue;
            }
            // Must make the same choice as InitGear so each effect is removed under the key it was
            // applied with.
            object sourceData = unique ? (object)effect : session;
            effect.SetSourceKey(sourceData);
            effect.Remove(session.Handler.RefCache.Stats, EntityEffectSourceData.None, EHitboxItem.None);
        }
    }

    /// <summary>
    /// Effects of this component are listed in the modifiers tooltip panel.
    /// </summary>
    public override EToolTipPanel? GetTooltipPanel() { return EToolTipPanel.Modifiers; }
}
