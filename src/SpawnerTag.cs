
/*  Used for tracing spawns back to their spawner
 */

public class SpawnerTag : RefTrackedBehavior<SpawnerTag> {
	/// <summary>
	/// Set at spawn so an entity can be traced back to the kind of spawner that made it.
	/// </summary>
	public string SpawnTypeName = "Undefined";
}
