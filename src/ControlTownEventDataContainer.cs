/*
 * Holds per-event data for the control event: capture duration, the two trackers and the reward
 * loot.
 */
using UnityEngine;

public class ControlTownEventDataContainer : BaseTownEventDataContainer
{
	public float CaptureTime;
	public ColliderPlayerTracker ControlPointCollider;
	public ColliderPlayerTracker EventParticipantColliderPlayerTracker;
	public LootTree RewardLoot;
}
