// Token: 0x02000536 RID: 1334
public interface IVehicleCrash
{
	// Token: 0x06001F96 RID: 8086
	void StartWatching();

	// Token: 0x06001F97 RID: 8087
	void StopWatching();
}
