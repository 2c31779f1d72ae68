using ParadoxNotion.Design;
using UnityEngine;

// Token: 0x0200051F RID: 1311
[SDKScript]
[Name("Spawn Mutator")]
public interface ISpawnMutator
{
	// Token: 0x06001F39 RID: 7993
	void Process(GameObject target, SpawnEventSourceData source, HurtRandom random);
}
