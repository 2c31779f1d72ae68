/*
 * On the server, applies Amount of wear to the durability storage of the carrier projectile's
 * current item at the impact point. Items without that component are left untouched.
 */
using UnityEngine;

public class ImpactBehaviorTriggerProjectileItemWear : BaseImpactBehavior
{
	public float Amount = 1f;

	public override void ImpactServer(ImpactDataContext context)
	{
		ItemProjectileManager projectileManager = context.CarrierEntity.GetComponent<ItemProjectileManager>();
		// A missing manager or item is logged and skipped.
		if (projectileManager == null || projectileManager.CurrentItem == null)
		{
			Debug.LogWarning("No item manager on projectile to apply wear");
			return;
		}
		if (projectileManager.CurrentItem == null)
		{
			Debug.LogWarning("Trigger wear behavior on projectile with no Item assigned to ItemProjectileManager." + context.CarrierEntity.name);
			return;
		}
		ItemComponentDurabilityStorage durability = projectileManager.CurrentItem.GetComponent<ItemComponentDurabilityStorage>();
		if (!(durability == null))
		{
			durability.TriggerWear(projectileManager.CurrentItem, Amount, context.HitInfo.Point);
		}
	}
}
