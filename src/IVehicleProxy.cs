// Token: 0x02000539 RID: 1337
public interface IVehicleProxy
{
	// Token: 0x06001FA9 RID: 8105
	void SetHasGearbox(bool value);

	// Token: 0x06001FAA RID: 8106
	void SetHasTailRotor(bool value);
}
