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
		// The success-hit override is used only on standard hits and falls back to the normal
		// asset when it is not set.
		ImpulseEffectAsset impulseEffectAsset = ((context.ImpactResponse != ECastImpactResult.Standard) ? PlayPredictedOnSourceOwner : (PlayPredictedOnSourceOwnerSuccessHitOverride ?? PlayPredictedOnSourceOwner));
		if (impulseEffectAsset != null)
		{
			ImpulseEffectContext context2 = default(ImpulseEffectContext);
			context2.SetFromImpact(context);
			context2.SourceLocal = true;
			impulseEffectAsset.Trigger(context2);
		}
	}

	public override void ImpactServer(ImpactDataContext context)
	{
		ImpulseEffectContext context2 = default(ImpulseEffectContext);
		context2.SetFromImpact(context);
		// The attacker's owner is skipped because it already played the predicted effect locally.
		NetworkPlayer? skipTarget = null;
		if (context.SourceRefCache != null)
		{
			skipTarget = context.SourceRefCache.networkView.owner;
		}
		ImpulseEffectAsset impulseEffectAsset = ((context.ImpactResponse != ECastImpactResult.Standard) ? PlayOnProxy : (PlayOnProxySuccessHitOverride ?? PlayOnProxy));
		if (impulseEffectAsset != null)
		{
			Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(impulseEffectAsset, context2, skipTarget);
		}
		if (PlaySerializedOnSourceOwner != null)
		{
			// This copy is sent only to the attacker's owner, not to proxies.
			Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(PlaySerializedOnSourceOwner, context2, skipTarget, playOnSource: true, playOnProxies: false);
		}
	}
}
