/*
 * Settings for a loot frenzy: run length and spawn interval in seconds, default 300 and 15, plus
 * search radius, marker key, container prefab, loot and tracker.
 */
using UnityEngine;

public class LootFrenzyTownEventDataContainer : BaseTownEventDataContainer
{
	public float Duration = 300;
	public float SpawnFrequency = 15;
	public float SpawnRadius = 50;
	public KeyObject SpawnLocationMarkerObject;
	public GameObject LootContainerPrefab;
	public LootTree RewardLoot;
	public ColliderPlayerTracker EventParticipantColliderPlayerTracker;
}
