/*
 * Tracks which water colliders a body is inside, as a set so duplicates collapse. It reports a
 * water height of 0 regardless of those colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class RigidbodyBouyancy : RefTrackedBehavior<RigidbodyBouyancy>, IBuoyancyObject {
	public HashSet<WaterCollider> InsideWaterColliders = new HashSet<WaterCollider>();

	public void AddWaterCollider(WaterCollider newCollider)
	{
		InsideWaterColliders.Add(newCollider);
	}

	public void RemoveWaterCollider(WaterCollider newCollider)
	{
		InsideWaterColliders.Remove(newCollider);
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public float GetWaterMaxHeight()
	{
		return 0;
	}
}
