/*
 * On the server, drops the carrier projectile's current item into the world at the impact point.
 * Placement uses the same alignment and offset rules as the spawn behaviors. Nothing spawns
 * without an ItemProjectileManager, without a current item, or with an empty stack. The dropped
 * item is non-kinematic on a hitbox hit. Otherwise it follows any rigidbody on the hit transform,
 * and stays kinematic when there is none.
 */
using UnityEngine;

public class ImpactBehaviorSpawnWorldItem : BaseImpactBehavior
{
	public EImpactSpawnAlignment Alignment;

	public Vector3 PositionOffset;

	public Vector3 RotationOffset;

	public override void ImpactServer(ImpactDataContext context)
	{
		Quaternion rotation = Quaternion.Euler(RotationOffset);
		switch (Alignment)
		{
		case EImpactSpawnAlignment.HitNormal:
			rotation = Quaternion.LookRotation(-context.HitInfo.Normal) * rotation;
			break;
		case EImpactSpawnAlignment.Velocity:
			rotation = Quaternion.LookRotation(context.Velocity.normalized) * rotation;
			break;
		}
		Vector3 point = context.HitInfo.Point + rotation * PositionOffset;
		ItemProjectileManager projectileManager = context.CarrierEntity.GetComponent<ItemProjectileManager>();
		if (projectileManager == null)
		{
			Debug.LogWarning("Spawn behavior on projectile with no ItemProjectileManager. Spawning nothing." + context.CarrierEntity.name);
			return;
		}
		if (projectileManager.CurrentItem == null)
		{
			Debug.LogWarning("Spawn behavior on projectile with no Item assigned to ItemProjectileManager. Spawning nothing." + context.CarrierEntity.name);
			return;
		}
		// An empty stack spawns nothing and logs nothing.
		if (projectileManager.CurrentItem.StackSize == 0)
		{
			return;
		}
		bool isKinematic = true;
		if (context.HitboxIdentifier != null)
		{
			isKinematic = false;
		}
		else
		{
			Rigidbody hitBody = context.HitInfo.Transform.GetComponent<Rigidbody>();
			if (hitBody != null)
			{
				isKinematic = hitBody.isKinematic;
			}
		}
		// The item is spawned with zero velocity.
		WorldItemServer.SpawnWorldItem(projectileManager.CurrentItem, point, Vector3.zero, rotation, isKinematic);
	}
}
