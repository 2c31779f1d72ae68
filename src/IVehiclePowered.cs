/*
 * Powered vehicle configured with engine, gearbox, tail rotor, rockets, gears, fuel rate and
 * throttle torque, with a power switch and a fuel item.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IVehiclePowered : IVehicle
{
	void SetHasEngine(bool state);

	void SetHasGearbox(bool state);

	void SetSecondsPerFuel(float seconds);

	void SetThrottleTorque(float torque);

	void SetHasTailRotor(bool state);

	void SetGears(List<GearCache> gears);

	ItemGeneratorAsset GetFuelItem();

	void SetPowered(bool powered);

	void SetHasRockets(bool state);
}
