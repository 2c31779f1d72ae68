/// <summary>
/// Provides its spawn window.
/// </summary>
public interface IUsesSpawnWindow
{
	SpawnWindowBase GetSpawnWindow();
}
