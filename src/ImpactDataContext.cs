/*
 * Mutable per-impact record handed to each impact behavior in turn. Behaviors read the hit, source
 * and effect data. Some of them write results back, such as HitStats and the largest stat impact
 * key and percentage, and later behaviors read these. Reset returns most fields to defaults so the
 * object can be reused. PopulateFromHit derives the material, impact response and relative
 * position from HitInfo.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class ImpactDataContext
{
	public ECastImpactResult ImpactResponse;

	public EMaterialType Material;

	public HitInfo HitInfo;

	public Vector3 Velocity;

	public List<IEntityEffect> EntityEffects;

	public ItemObject SourceItem;

	public GameObject SourceEntity;

	public GameObject CarrierEntity;

	public int EventHash;

	public bool HitSomething;

	public bool HitHint;

	public EventHitboxHint Hint;

	public EntityReferenceCache SourceRefCache;

	public HitboxIdentifier HitboxIdentifier;

	public EntityFluidEffectKey PrimaryEffectType;

	public EntityFluidEffectKey HitMinableEffect;

	public EntityStats HitStats;

	public float MaxStatImpactPercentage;

	public Vector3 SourcePosition;

	public Vector3 RelativePosition;

	public EntityFluidEffectKey MaxStatImpactKey;

	internal void Reset()
	{
		ImpactResponse = ECastImpactResult.Nothing;
		Material = EMaterialType.Dirt;
		HitMinableEffect = null;
		HitInfo = default(HitInfo);
		Velocity = Vector3.zero;
		EntityEffects = null;
		SourceEntity = null;
		CarrierEntity = null;
		EventHash = -1;
		HitSomething = false;
		HitHint = false;
		Hint = null;
		SourceRefCache = null;
		HitboxIdentifier = null;
		PrimaryEffectType = null;
		HitStats = null;
		MaxStatImpactPercentage = 0f;
		SourcePosition = Vector3.zero;
		RelativePosition = Vector3.zero;
		MaxStatImpactKey = null;
	}

	public void PopulateFromHit()
	{
		// With no hit transform, material and response keep their current values, for example Dirt
		// and Nothing after Reset.
		if (!(HitInfo.Transform == null))
		{
			EMaterialType materialFromHit = PhysicsHelpers.GetMaterialFromHit(HitInfo, out HitMinableEffect);
			Material = materialFromHit;
			ImpactResponse = ECastImpactResult.Standard;
			// A surface whose minable effect differs from the primary effect type is marked
			// Invalid; when both are null the response stays Standard.
			if (HitMinableEffect != PrimaryEffectType)
			{
				ImpactResponse = ECastImpactResult.Invalid;
			}
			// The offset runs from the hit transform's origin to the hit point.
			RelativePosition = HitInfo.Point - HitInfo.Transform.position;
		}
	}
}
