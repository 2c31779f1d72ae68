/*
 * Picks impulse effects by impact result: a standard hit uses the success override when it is set,
 * and anything else uses the base asset. The client triggers the predicted effect locally, marked
 * as coming from the local source. The server triggers the proxy effect with the source owner as
 * skip target, and can also send a serialized effect to that owner.
 */
using uLink;

public class ImpactBehaviorPlayImpulseEffect : BaseImpactBehavior
{
	public ImpulseEffectAsset PlayPredictedOnSourceOwner;

	public ImpulseEffectAsset PlayOnProxy;

	public ImpulseEffectAsset PlaySerializedOnSourceOwner;

	public ImpulseEffectAsset PlayPredictedOnSourceOwnerSuccessHitOverride;

	public ImpulseEffectAsset PlayOnProxySuccessHitOverride;

	public override void ImpactClient(ImpactDataContext context)
	{
		// For example, a standard hit with no override set falls back to
		// PlayPredictedOnSourceOwner.
		ImpulseEffectAsset impulseEffectAsset = ((context.ImpactResponse != ECastImpactResult.Standard) ? PlayPredictedOnSourceOwner : (PlayPredictedOnSourceOwnerSuccessHitOverride ?? PlayPredictedOnSourceOwner));
		if (impulseEffectAsset != null)
		{
			ImpulseEffectContext effectContext = default(ImpulseEffectContext);
			effectContext.SetFromImpact(context);
			effectContext.SourceLocal = true;
			impulseEffectAsset.Trigger(effectContext);
		}
	}

	public override void ImpactServer(ImpactDataContext context)
	{
		ImpulseEffectContext effectContext = default(ImpulseEffectContext);
		effectContext.SetFromImpact(context);
		// The skip target stays null when the context has no source reference cache.
		NetworkPlayer? skipTarget = null;
		if (context.SourceRefCache != null)
		{
			// The skip target is the player who owns the source entity's network view.
			skipTarget = context.SourceRefCache.networkView.owner;
		}
		ImpulseEffectAsset impulseEffectAsset = ((context.ImpactResponse != ECastImpactResult.Standard) ? PlayOnProxy : (PlayOnProxySuccessHitOverride ?? PlayOnProxy));
		if (impulseEffectAsset != null)
		{
			Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(impulseEffectAsset, effectContext, skipTarget);
		}
		if (PlaySerializedOnSourceOwner != null)
		{
			// This copy is sent only to the attacker's owner, not to proxies.
			Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(PlaySerializedOnSourceOwner, effectContext, skipTarget, playOnSource: true, playOnProxies: false);
		}
	}
}
