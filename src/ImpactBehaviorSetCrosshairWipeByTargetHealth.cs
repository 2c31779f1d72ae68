/// <summary>
/// On the server, picks one fluid stat of the hit entity and sends its fill level to the source
/// owner's crosshair. The search runs in order. First comes the primary effect type. Then, unless
/// OnlyCheckPrimary is set, the first effect in the context list that resolves to a fluid stat.
/// Last is the MaxStatImpactKey recorded by earlier behaviors.
/// </summary>
public class ImpactBehaviorSetCrosshairWipeByTargetHealth : BaseImpactBehavior
{
	public bool OnlyCheckPrimary;

	public override void ImpactServer(ImpactDataContext context)
	{
		// The crosshair cannot be wiped without stats to read or an owner to send to.
		if (context.HitStats == null || context.SourceRefCache == null)
		{
			return;
		}
		EntityStats hitStats = context.HitStats;
		IEntityFluidEffect entityFluidEffect = null;
		if (context.PrimaryEffectType != null)
		{
			EntityFluidEffectKey key = hitStats.ResolveType(context.PrimaryEffectType);
			entityFluidEffect = hitStats.GetFluidEffect(key);
		}
		if (entityFluidEffect == null && !OnlyCheckPrimary)
		{
			for (int i = 0; i < context.EntityEffects.Count; i++)
			{
				EntityFluidEffectKey effectKey = context.EntityEffects[i].GetEffectKey();
				// Effects without a fluid key cannot resolve to a stat and are skipped.
				if (!(effectKey != null))
				{
					continue;
				}
				IEntityFluidEffect fluidEffect = hitStats.GetFluidEffect(hitStats.ResolveType(effectKey));
				if (fluidEffect != null)
				{
					entityFluidEffect = fluidEffect;
					break;
				}
			}
		}
		if (entityFluidEffect == null && context.MaxStatImpactKey != null)
		{
			entityFluidEffect = hitStats.GetFluidEffect(hitStats.ResolveType(context.MaxStatImpactKey));
		}
		if (entityFluidEffect != null)
		{
			float percentFull = entityFluidEffect.GetPercentFull();
			float minValue = entityFluidEffect.GetMinValue();
			float maxValue = entityFluidEffect.GetMaxValue();
			// Non-velocity stats get their velocity mapped into the min-to-max range; for example,
			// min 0, max 100 and velocity 25 give 0.25, while velocity stats get 0.
			float initialStrength = (!entityFluidEffect.IsVelocityStat() ? ((entityFluidEffect.GetVelocity(true) - minValue) / (maxValue - minValue)) : 0f);
			Singleton<EffectManagerServer>.Instance.SetCrosshairWipe(percentFull, 0.35f, initialStrength, context.SourceRefCache.networkView.owner);
		}
	}
}
