// Token: 0x020004CA RID: 1226
[SDKScript]
public interface IItemGenTakesSpawnSourceData
{
	// Token: 0x06001E5C RID: 7772
	void SetSpawnEvent(SpawnEventSourceData sourceData);
}
