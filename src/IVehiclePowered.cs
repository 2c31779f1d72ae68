using System.Collections.Generic;
using UnityEngine;

// Token: 0x02000538 RID: 1336
public interface IVehiclePowered : IVehicle
{
	// Token: 0x06001F9E RID: 8094
	void SetHasEngine(bool state);

	// Token: 0x06001F9F RID: 8095
	void SetHasGearbox(bool state);

	// Token: 0x06001FA0 RID: 8096
	void SetSecondsPerFuel(float seconds);

	// Token: 0x06001FA1 RID: 8097
	void SetThrottleTorque(float torque);

	// Token: 0x06001FA2 RID: 8098
	void SetHasTailRotor(bool state);

	// Token: 0x06001FA3 RID: 8099
	void SetGears(List<GearCache> gears);

	// Token: 0x06001FA4 RID: 8100
	ItemGeneratorAsset GetFuelItem();

	// Token: 0x06001FA5 RID: 8101
	void SetPowered(bool powered);

	// Token: 0x06001FA6 RID: 8102
	void SetHasRockets(bool state);
}
