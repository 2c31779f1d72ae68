/*
 * Tracked component marking a transform as a hitbox, linking it to stats, a network view and
 * hit-marker display.
 */
using UnityEngine;

[SDKScript]
public class HitboxIdentifier : RefTrackedBehavior<HitboxIdentifier>
{
	public EHitboxItem Item;

	public EntityStats Stats;

	public HNetworkView NetworkView;

	public int Priority = 1;

	public bool ShowHitMarkers = true;

	public GameObject ServerColliderConfig;
}
