/*
 * Mutates a spawned GameObject from spawn source data and a random source.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Spawn Mutator")]
public interface ISpawnMutator
{
	void Process(GameObject target, SpawnEventSourceData source, HurtRandom random);
}
