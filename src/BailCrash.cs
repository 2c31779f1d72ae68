/*
 * Crashes a passenger who leaves a seat while the vehicle moves faster than MaxSafeExitSpeed, but
 * only if ground lies within 2.5 units below them.
 */
using UnityEngine;

public class BailCrash : HurtMonoBehavior
{
	public float MaxSafeExitSpeed;

	private VehiclePassenger[] _passengers;
	private IVehicle _vehicle;
	private VehicleCrashManager _crashManager;

	private void Awake()
	{
		_crashManager = GetComponent<VehicleCrashManager>();
		_vehicle = GetComponent<IVehicle>();
		_passengers = _vehicle.GetPassengers();

		for (int i = 0; i < _passengers.Length; i++)
		{
			// Copying the loop index gives each exit handler its own seat index.
			int index = i;
			_passengers[i].PostOnExit += () => DoBailCheck( index );
		}
	}

	private void DoBailCheck( int index )
	{
		if (_passengers[index].LastPassenger == null)
			return;

		EntityReferenceCache erc = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(_passengers[index].LastPassenger.transform);
		if (erc == null)
			return;

		if (erc.PlayerStatManager != null && erc.PlayerStatManager.Dead)
			return;

		// Squared speeds are compared; with MaxSafeExitSpeed 5, a speed of 6 gives 36 > 25 and
		// goes on to the ground check.
		if (_vehicle.GetVelocity().sqrMagnitude > MaxSafeExitSpeed * MaxSafeExitSpeed)
		{
			Vector3 expectedPlayerPosition = _passengers[index].LastPassenger.transform.position;
			if (Physics.Raycast(expectedPlayerPosition, Vector3.down, 2.5f, LayerMaskManager.PlayerMoveSlow, QueryTriggerInteraction.Ignore))
			{
				_crashManager.BailCrash( _passengers[index].LastPassenger );
			}
		}
	}
}
