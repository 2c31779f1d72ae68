/*
 * Crashes every occupant when a collision's impulse exceeds a limit, checked both when contact
 * starts and on each frame of sustained contact, but only between StartWatching and StopWatching.
 */
using UnityEngine;

public class CollisionCrash : HurtMonoBehavior, IVehicleCrash
{
	public bool UseDirectionalLimits;
	public float SimpleImpulseLimit;
	public Vector3 PositiveCollisionLimits;
	public Vector3 NegativeCollisionLimits;
	private Transform _transform;
	private VehicleCrashManager _crashManager;
	private bool _active;

	private void Awake()
	{
		_transform = transform;
		_crashManager = GetComponent<VehicleCrashManager>();
	}

	void OnCollisionEnter( Collision collision )
	{
		if (!_active)
		{
			return;
		}

		if (UseDirectionalLimits)
		{
			HandleDirectionalCollision( collision );
		}
		else
		{
			HandleCollision( collision );
		}
	}

	void OnCollisionStay(Collision collision)
	{
		if (!_active)
		{
			return;
		}

		if (UseDirectionalLimits)
		{
			HandleDirectionalCollision( collision );
		}
		else
		{
			HandleCollision( collision );
		}
	}

	private void HandleCollision( Collision collision )
	{
		// Squared magnitudes are compared, so SimpleImpulseLimit is the largest allowed impulse
		// length in any direction.
		if (collision.impulse.sqrMagnitude > SimpleImpulseLimit * SimpleImpulseLimit)
		{
			_crashManager.CrashAll( Vector3.zero );
		}
	}

	private void HandleDirectionalCollision( Collision collision )
	{
		// The impulse is moved into this object's local axes, and each component must stay between
		// its NegativeCollisionLimits and PositiveCollisionLimits bound. With
		// NegativeCollisionLimits.z at -500, a local z of -600 triggers the crash, and the first
		// axis out of range crashes and returns.
		Vector3 localImpulse = _transform.InverseTransformVector( collision.impulse );
		if (localImpulse.x > PositiveCollisionLimits.x || localImpulse.x < NegativeCollisionLimits.x)
		{
			_crashManager.CrashAll( Vector3.zero );
			return;
		}

		if (localImpulse.y > PositiveCollisionLimits.y || localImpulse.y < NegativeCollisionLimits.y)
		{
			_crashManager.CrashAll( Vector3.zero );
			return;
		}

		if (localImpulse.z > PositiveCollisionLimits.z || localImpulse.z < NegativeCollisionLimits.z)
		{
			_crashManager.CrashAll( Vector3.zero );
			return;
		}
	}

	public void StartWatching()
	{
		_active = true;
	}

	public void StopWatching()
	{
		_active = false;
	}
}
