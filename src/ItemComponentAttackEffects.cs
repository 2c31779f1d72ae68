/*
 * Adds a list of entity effects to the holder's attack configuration while the item is equipped.
 * Awake calls Acquire on each effect, InitEquip appends the list to the handler's
 * AttackConfiguration and recombines it, and TeardownEquip clears that configuration's effects. No
 * field is networked, since all four stream methods are empty.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

[Serializable]
[Name("Effects/Attack Effects")]
public class ItemComponentAttackEffects : ItemComponentBase, IItemComponentComparable {

    [AllowDerived]
    public List<IEntityEffect> Effects = new List<IEntityEffect>();

    /// <summary>
    /// Clone and CopyTo both copy effect references, so the new list holds the same effect
    /// instances.
    /// </summary>
    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentAttackEffects();
        newComp.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++) {
            newComp.Effects.Add(Effects[i]);
        } 
        return newComp;
    }

    public void CopyTo(ItemComponentAttackEffects target) {
        var casted = target as ItemComponentAttackEffects;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentAttackEffects");
            return;
        }
        casted.Effects.Clear();
        for (int i = 0; i < Effects.Count; i++) {
            casted.Effects.Add(Effects[i]);
        } 
    }

    public override void Reset() {
        // Empties the list in place; a null list stays null.
        if (Effects != null) {
            Effects.Clear();
        }
    }

    public override void WriteFrequent(uLink.BitStream stream) {

    }

    public override void ReadFrequent(uLink.BitStream stream) {

    }

    public override void WriteFull(uLink.BitStream stream) {

    }

    public override void ReadFull(uLink.BitStream stream) {

    }

    public override void Awake(ItemObject item, bool firstCreation) {
        base.Awake(item, firstCreation);
        for (int i = 0; i < Effects.Count; i++) {
            // Null entries in the list are skipped.
            if (Effects[i] == null) {
                continue;
            }
            Effects[i].Acquire();
        }
    }

    public override void InitEquip(EquipSession session) {
        // The effects are appended first and ReCombineEffects runs after, so the recombination
        // includes this item's list.
        session.Handler.RefCache.AttackConfiguration.AttackEffects.AddRange(Effects);
        session.Handler.RefCache.AttackConfiguration.ReCombineEffects();
    }

    public override void TeardownEquip(EquipSession session) {
        session.Handler.RefCache.AttackConfiguration.ClearEffects();
    }

    public override EToolTipPanel? GetTooltipPanel() {
        return EToolTipPanel.AttackEffects;
    }
}
