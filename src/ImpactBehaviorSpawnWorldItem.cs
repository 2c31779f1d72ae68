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
		ItemProjectileManager component = context.CarrierEntity.GetComponent<ItemProjectileManager>();
		if (component == null)
		{
			Debug.LogWarning("Spawn behavior on projectile with no ItemProjectileManager. Spawning nothing." + context.CarrierEntity.name);
			return;
		}
		if (component.CurrentItem == null)
		{
			Debug.LogWarning("Spawn behavior on projectile with no Item assigned to ItemProjectileManager. Spawning nothing." + context.CarrierEntity.name);
			return;
		}
		// An empty stack leaves nothing to drop.
		if (component.CurrentItem.StackSize == 0)
		{
			return;
		}
		// Items stick kinematically to static geometry, fall freely off hitboxes, and copy the
		// kinematic state of a struck rigidbody.
		bool isKinematic = true;
		if (context.HitboxIdentifier != null)
		{
			isKinematic = false;
		}
		else
		{
			Rigidbody component2 = context.HitInfo.Transform.GetComponent<Rigidbody>();
			if (component2 != null)
			{
				isKinematic = component2.isKinematic;
			}
		}
		WorldItemServer.SpawnWorldItem(component.CurrentItem, point, Vector3.zero, rotation, isKinematic);
	}
}
