/*
 * Level singleton, marked with StripComponentOnServer, whose editor context-menu command rebakes
 * every active WaterBuilder.
 */
using UnityEngine;

[SDKScript(Full = true)]
[StripComponentOnServer]
public class WaterManager : LevelSingleton<WaterManager>
{
	public bool UseHurtWater = true;

	#region Baking
	[ContextMenu("Rebake All")]
	void RebakeAll()
	{
		WaterBuilder[] builders = FindObjectsOfType<WaterBuilder>();
		foreach(var builder in builders)
		{
			builder.Rebake();
		}
	}
	#endregion
}
