/*
 * A seat that refuses a passenger when the head area is obstructed, using a sphere overlap and a
 * short ray before the base reservation runs.
 */
using UnityEngine;

public class VehiclePassengerUnsafeEntry : VehiclePassenger
{
	public Vector3 LocalHeadPosition;

	public float HeadCheckRadius;

	public LayerMask HeadCheckCollisionMask;

	private static Collider[] _colliderBuffer = new Collider[10];

	private static RaycastHit[] _hitBuffer = new RaycastHit[10];

	public override bool SetPassenger(GameObject passenger)
	{
		int blockingHits = Physics.OverlapSphereNonAlloc(_vehicleTransform.position + _vehicleTransform.TransformVector(LocalHeadPosition), HeadCheckRadius, _colliderBuffer, (int)HeadCheckCollisionMask, QueryTriggerInteraction.Ignore);
		// The ray starts halfway to the head point and runs toward it for half the untransformed
		// head distance; each query fills at most 10 results in shared static buffers.
		blockingHits += Physics.RaycastNonAlloc(_vehicleTransform.position + _vehicleTransform.TransformVector(LocalHeadPosition) / 2f, _vehicleTransform.TransformVector(LocalHeadPosition), _hitBuffer, LocalHeadPosition.magnitude / 2f, (int)HeadCheckCollisionMask, QueryTriggerInteraction.Ignore);
		if (blockingHits > 0)
		{
			// When obstructed, a motorbike is told to return upright with argument 2, and entry is
			// refused.
			VehicleMotorbike vehicleMotorbike = _vehicle as VehicleMotorbike;
			if (vehicleMotorbike != null)
			{
				vehicleMotorbike.ReturnToUpright(2f);
			}
			return false;
		}
		return base.SetPassenger(passenger);
	}
}
