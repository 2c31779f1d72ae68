// Token: 0x0200053D RID: 1341
public interface IWheeledVehicle : IVehicle
{
	// Token: 0x06001FB9 RID: 8121
	CustomWheelCollider GetWheel(int slotIndex);

	// Token: 0x06001FBA RID: 8122
	void OnParkClampBreak();

	// Token: 0x06001FBB RID: 8123
	float GetLateralSlip();

	// Token: 0x06001FBC RID: 8124
	float GetLongnitudinalSlip();

	// Token: 0x06001FBD RID: 8125
	void SetTractionScale(float tractionScale);
}
