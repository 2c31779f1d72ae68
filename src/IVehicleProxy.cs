/// <summary>
/// Vehicle proxy told whether it has a gearbox and a tail rotor.
/// </summary>
public interface IVehicleProxy
{
	void SetHasGearbox(bool value);

	void SetHasTailRotor(bool value);
}
