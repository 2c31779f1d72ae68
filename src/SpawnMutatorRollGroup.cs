/*
 * Rolls one mutator from RollGroup using the random source and the spawn's rarity as a float, then
 * processes that mutator on the same object.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using System.Linq;

using UnityEngine;

[Name("Roll Group")]
[SDKScript(Full = true)]
public class SpawnMutatorRollGroup : SpawnMutatorBase
{
    public GenericRollGroup<SpawnMutatorBase> RollGroup = new GenericRollGroup<SpawnMutatorBase>();

    /// <summary>
    /// Per-instance buffer, cleared before each roll.
    /// </summary>
    readonly List<SpawnMutatorBase> _resultBuffer = new List<SpawnMutatorBase>();

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (RollGroup == null)
            return;

        // RollCount is forced to 1 on every call, replacing any configured count; only the first
        // result is used anyway.
        RollGroup.RollCount = 1;

        _resultBuffer.Clear();
        RollGroup.Roll(_resultBuffer, random, sourceData.GetRarityFloat());

        // An empty roll leaves the object unchanged.
        var processor = _resultBuffer.FirstOrDefault();
        if (processor != null)
        {
            processor.Process(go, sourceData, random);
        }
    }

    public override string ToString()
    {
        return "RG|" + (RollGroup != null ? " RollGroup (" + RollGroup.Records.Count + ")" : string.Empty);
    }

    
}
