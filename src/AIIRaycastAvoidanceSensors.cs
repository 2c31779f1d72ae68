/*
 * Queries, by direction and optional local rotation, a distance, position or RaycastHit, with a
 * distance limit.
 */
using UnityEngine;

public interface AIIRaycastAvoidanceSensors
{
	float DistanceAt(Vector3 dir, bool localRotation);

	Vector3 AbsolutePositionAt(Vector3 dir, bool localRotation);

	float DistanceLimit { get; }

	RaycastHit HitAt(Vector3 dir, bool localRotation);
}
