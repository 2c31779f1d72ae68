/*
 * For hitboxes that show hit markers, the client plays an impact-hit animation input on the hit
 * entity from the impact velocity. The server sends the source owner a crit confirm for head hits
 * and a hit confirm for any other hitbox.
 */
using UnityEngine;

public class ImpactBehaviorTriggerCrosshairHitMarker : BaseImpactBehavior
{
	public override void ImpactClient(ImpactDataContext context)
	{
		if (context.HitboxIdentifier != null && context.HitboxIdentifier.ShowHitMarkers)
		{
			// The entity is looked up through the hitbox's network view transform rather than the
			// collider that was hit.
			EntityReferenceCache byTransform = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(context.HitboxIdentifier.NetworkView.transform);
			if (byTransform != null && byTransform.RenderManager != null)
			{
				byTransform.RenderManager.AnimationInputs.ImpactHit(context.Velocity);
			}
		}
	}

	public override void ImpactServer(ImpactDataContext context)
	{
		if (context.HitboxIdentifier != null && context.HitboxIdentifier.ShowHitMarkers)
		{
			if (context.HitInfo.HitBox == EHitboxItem.Head)
			{
				Singleton<BallisticsManagerBase>.Instance.Server().NotifyCritConfirm(context.SourceEntity.HNetworkView().owner);
			}
			else
			{
				Singleton<BallisticsManagerBase>.Instance.Server().NotifyHitConfirm(context.SourceEntity.HNetworkView().owner);
			}
		}
	}
}
