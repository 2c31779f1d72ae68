/*
 * Sets the default velocity of one fluid stat on a spawned object to a value generated from the
 * spawn's source data and random source.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Stats/Set Default Velocity")]
public class SpawnMutatorStatVelocitySetter : SpawnMutatorStatSetter {
    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random) {
        if ( Value == null ) {
            return;
        }

        // The value is generated before the stats lookup, so the random source is advanced even
        // when the target has no EntityStats.
        var value = Value.GenerateValue( sourceData, random );
        var stats = target.GetComponent<EntityStats>();
        if ( stats == null ) {
            return;
        }
        // A stat under Key that is not a StandardEntityFluidEffect is reported as missing.
        var effect = stats.GetFluidEffect(Key) as StandardEntityFluidEffect;
        if (effect == null)
        {
            Debug.LogWarning(string.Format("Stat {0} was missing on {1}", Key, target.name), target);
            return;
        }
        effect.SetDefaultVelocity( value );
    }
}
