/*
 * Value type carrying a view id, target entity time, hitbox, projection age, event index and
 * impact offset.
 */
using UnityEngine;

public struct BallisticsEventHintClient
{
	public HNetworkViewID ViewId;

	public int TargetEntityTime;

	public EHitboxItem Hitbox;

	public byte ProjectionAge;

	public int EventIndex;

	public Vector3 ImpactPositionEntityOffset;
}
