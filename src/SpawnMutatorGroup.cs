/*
 * Runs each child mutator in list order on the same object, source data and random source. Later
 * children therefore act on what earlier ones changed.
 */
using ParadoxNotion.Design;
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

[Name("Mutator Group")]
public class SpawnMutatorGroup : SpawnMutatorBase
{
    [AllowDerived]
	public List<ISpawnMutator> Components = new List<ISpawnMutator>();
	
	public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
	{
        // A null list logs an error and stops; an empty list simply does nothing.
        if (Components == null)
        {
            Debug.LogError("Builder was null on SpawnMutatorSubBuilder!",go);
            return;
        }
        foreach(var component in Components)
        {
            component.Process(go, sourceData, seed);
        }

	}
	
	
	public override string ToString()
	{
		return string.Format("{0} : {1} Components", base.ToString(), Components.Count);
	}
}
