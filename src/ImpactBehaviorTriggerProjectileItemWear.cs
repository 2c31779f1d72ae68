using UnityEngine;

public class ImpactBehaviorTriggerProjectileItemWear : BaseImpactBehavior
{
	public float Amount = 1f;

	public override void ImpactServer(ImpactDataContext context)
	{
		ItemProjectileManager component = context.CarrierEntity.GetComponent<ItemProjectileManager>();
		if (component == null || component.CurrentItem == null)
		{
			Debug.LogWarning("No item manager on projectile to apply wear");
			return;
		}
		if (component.CurrentItem == null)
		{
			Debug.LogWarning("Trigger wear behavior on projectile with no Item assigned to ItemProjectileManager." + context.CarrierEntity.name);
			return;
		}
		ItemComponentDurabilityStorage component2 = component.CurrentItem.GetComponent<ItemComponentDurabilityStorage>();
		if (!(component2 == null))
		{
			component2.TriggerWear(component.CurrentItem, Amount, context.HitInfo.Point);
		}
	}
}
