/*
 * Runs another builder's full build on the same object, source data and random source, so one
 * builder's mutators can be reused inside another's.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Sub Builder")]
public class SpawnMutatorSubBuilder : SpawnMutatorBase {
	public SpawnObjectBuilder Builder;

	public override void ProcessBase( GameObject go, SpawnEventSourceData sourceData, HurtRandom seed ) {
		if ( Builder == null ) {
			Debug.LogError( "Builder was null on SpawnMutatorSubBuilder!", go );
			return;
		}

		Builder.BuildPrefab( go, sourceData, seed );
	}

    public override string ToString()
    {
        if (Builder != null)
        {
            // For a builder named X this gives "[X] " followed by the base text.
            return string.Format("[{0}] {1}", Builder.name, base.ToString());
        }
        return base.ToString();
    }
}
