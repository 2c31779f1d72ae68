/*
 * On the server, network-spawns ServerPrefab at the impact point, rotated by Alignment and then by
 * RotationOffset, with PositionOffset applied in that rotated frame.
 */
using UnityEngine;

public class ImpactBehaviorSpawnNetworkEntity : BaseImpactBehavior
{
	public EImpactSpawnAlignment Alignment;

	public Vector3 PositionOffset;

	public Vector3 RotationOffset;

	public NetworkInstantiateConfig ServerPrefab;

	public override void ImpactServer(ImpactDataContext context)
	{
		Quaternion rotation = Quaternion.Euler(RotationOffset);
		switch (Alignment)
		{
		case EImpactSpawnAlignment.HitNormal:
			// Looking along the negative normal points the spawn's forward axis into the surface.
			rotation = Quaternion.LookRotation(-context.HitInfo.Normal) * rotation;
			break;
		case EImpactSpawnAlignment.Velocity:
			rotation = Quaternion.LookRotation(context.Velocity.normalized) * rotation;
			break;
		}
		// The offset is applied in the rotated frame; for example, with HitNormal alignment and no
		// rotation offset, (0, 0, -0.1) moves the spawn 0.1 units out from the surface.
		Vector3 position = context.HitInfo.Point + rotation * PositionOffset;
		if (ServerPrefab == null)
		{
			Debug.LogWarning("Missing entity on spawning impact behavior " + context.SourceEntity.name);
		}
		else
		{
			Singleton<HNetworkManager>.Instance.NetInstantiate(ServerPrefab, position, rotation);
		}
	}
}
