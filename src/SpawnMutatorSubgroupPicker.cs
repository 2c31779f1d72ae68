/*
 * Picks one builder from a level-keyed mapping using the spawn's level and random source, then
 * runs that builder's build on the object.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Groups/Random Subgroup")]
public class SpawnMutatorSubgroupPicker : SpawnMutatorBase {

	[AllowDerived]
	public SpawnBuilderPicker Picker = new SpawnBuilderPicker();

	public override void ProcessBase( GameObject go, SpawnEventSourceData sourceData, HurtRandom seed ) {
		var builder = Picker.Pick( sourceData.Level, seed );
		// A null pick leaves the object unchanged.
		if ( builder != null ) {
			builder.BuildPrefab( go, sourceData, seed );
		}
	}

    public override string ToString()
    {
        return string.Format("Subgroup Picker : {0} - {1} items", base.ToString(), Picker.Mapping.Count);
    }
}
