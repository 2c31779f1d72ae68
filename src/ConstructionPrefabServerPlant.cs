/*
 * Marks every GameObjectSerializer on a deployed plant for serialization once deployment finishes.
 */
using UnityEngine;

public class ConstructionPrefabServerPlant : ConstructionPrefabServer
{
	protected override void PostDeploy(GameObject deployedObject)
	{
		foreach (GameObjectSerializer gameObjectSerializer in deployedObject.GetComponents<GameObjectSerializer>())
		{
			gameObjectSerializer.SerializeObject = true;
		}
	}
}
