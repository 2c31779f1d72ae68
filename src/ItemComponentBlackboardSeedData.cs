/*
 * Stores named, typed values that are written into an equipped item's state machine blackboard.
 * InitEquip creates any missing variable with the seed's type and then sets its value, and
 * SetOrAdd lets other code change or add a seed by name. Nothing is networked.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using ParadoxNotion.Design;
using UnityEngine;

public class ItemComponentBlackboardSeedData : ItemComponentBase {

    [AllowDerived]
    public List<BlackboardSeedData> BlackboardSeedValues = new List<BlackboardSeedData>();

    /// <summary>
    /// Clone goes through CopyTo, so both share one copying path.
    /// </summary>
    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentBlackboardSeedData();
        CopyTo(newComp);
        return newComp;
    }

    public void CopyTo(ItemComponentBlackboardSeedData target) {
        var casted = target as ItemComponentBlackboardSeedData;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentBlackboardSeedData");
            return;
        }
        casted.BlackboardSeedValues.Clear();
        for (int i = 0; i < BlackboardSeedValues.Count; i++) {
            // Each seed gets its own clone, in copies and clones alike.
            casted.BlackboardSeedValues.Add(BlackboardSeedValues[i].TryClone());
        } 
    }

    public override void Reset() {
        if (BlackboardSeedValues != null) {
            BlackboardSeedValues.Clear();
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

    public override void InitEquip(EquipSession session) {
        BlackboardSource source = session.StateMachine.localBlackboard;
        for (int i = 0; i < BlackboardSeedValues.Count; i++) {
            BlackboardSeedData seed = BlackboardSeedValues[i];
            // A variable already on the blackboard keeps its declaration and only takes the seed's
            // value.
            if (source.GetVariable(seed.Name, seed.GetVarType()) == null) {
                source.AddVariable(seed.Name,seed.GetVarType());
            }
            source.SetValue(seed.Name, seed.Value);
        }
    }

    /// <summary>
    /// Finds seeds by name; if a same-named seed has a different type, it warns and changes
    /// nothing. When several seeds share the name, all must match T and the last one gets the
    /// value. With no match a new seed is appended; for example, SetOrAdd&lt;int&gt;("Clip", 5) on
    /// an empty list adds one int seed named Clip holding 5.
    /// </summary>
    public void SetOrAdd<T>(string name, T value) {
        BlackboardSeedData<T> found = null;
        foreach (var data in BlackboardSeedValues) {
            if (data.Name != name) {
                continue;
            }
            found = data as BlackboardSeedData<T>;
            if (found == null) {
                Debug.LogWarningFormat("Blackboard seed data for item doesn't match existing type. Name: {0} Expected Type: {1} Actual: {2}"
                    ,name,typeof(T),data.GetVarType());
                return;
            }
        }
        if (found == null) {
            found = new BlackboardSeedData<T>();
            BlackboardSeedValues.Add(found);
            found.Name = name;
        }
        found.Value = value;
    }
}
