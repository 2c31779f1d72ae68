using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Adds the destroy in time component to an object so it can be cleaned up without external influence
/// </summary>
[Name("Destroy In Time")]
public class SpawnMutatorDestroyInTime : SpawnMutatorBase 
{
    public bool Enable = true;
    public float DestroyDelay = 30f;
    public bool LOSCheckOnDestroy;
    public float LOSRetryTime = 120f;

	/// <summary>
	/// Server only: clients never get a DestroyInTime from this mutator.
	/// </summary>
	public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random )
    {
        if (!uLink.Network.isServer)
            return;

        var dit = target.GetOrAddComponent<DestroyInTime>();

        // The component is toggled even when disabled, so a DestroyInTime already on the prefab
        // can be switched off; the timings only apply when enabled.
        dit.SetActive(Enable);
        if (!Enable)
            return;

        dit.DestroyDelay = DestroyDelay;
        dit.LOSCheckOnDestroy = LOSCheckOnDestroy;
        dit.LOSRetryTime = LOSRetryTime;
    }
}
