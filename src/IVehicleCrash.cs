/// <summary>
/// Crash watcher started and stopped on demand.
/// </summary>
public interface IVehicleCrash
{
	void StartWatching();

	void StopWatching();
}
