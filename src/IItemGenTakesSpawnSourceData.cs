/// <summary>
/// Item generator that is given spawn event source data.
/// </summary>
[SDKScript]
public interface IItemGenTakesSpawnSourceData
{
	void SetSpawnEvent(SpawnEventSourceData sourceData);
}
