/// <summary>
/// Told of a spawn with a float level.
/// </summary>
public interface IOnSpawnCallbackReceiver
{
	void OnSpawned(float level);
}
