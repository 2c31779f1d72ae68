/// <summary>
/// Wheeled vehicle with wheels by slot, slip readings, traction scale and a park clamp break call.
/// </summary>
public interface IWheeledVehicle : IVehicle
{
	CustomWheelCollider GetWheel(int slotIndex);

	void OnParkClampBreak();

	float GetLateralSlip();

	float GetLongnitudinalSlip();

	void SetTractionScale(float tractionScale);
}
