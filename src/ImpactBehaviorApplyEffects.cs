/*
 * Applies the context's entity effects to the stats of whatever was hit and records the effect
 * with the largest impact. Stats come from the hitbox identifier when it has them, otherwise from
 * an EntityStats tracked on the hit transform. They are written back to context.HitStats for later
 * behaviors. On the server each effect is scaled by Multiplier times a distance falloff. On the
 * client only Multiplier is used, and a fallback impact percentage is set when no stats are found.
 */
using UnityEngine;

public class ImpactBehaviorApplyEffects : BaseImpactBehavior
{
	/// <summary>
	/// A single instance is reused for every impact; each call overwrites the fields it uses before
	/// passing it to Apply.
	/// </summary>
	private readonly EntityEffectSourceData _effectSource = new EntityEffectSourceData();

	public float Multiplier = 1f;

	/// <summary>
	/// The default curve holds the value 1 across its keys, so by default there is no falloff.
	/// </summary>
	public AnimationCurve DistanceFalloffMultiplier = new AnimationCurve(new Keyframe(0f, 1f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));

	public float ImpactForce = 10f;

	public bool DebugNode;

	public override void ImpactServer(ImpactDataContext context)
	{
		HitInfo hitInfo = context.HitInfo;
		Vector3 point = hitInfo.Point;
		Vector3 normal = hitInfo.Normal;
		// Hitbox stats take priority; when the hitbox is missing or has no stats, the lookup goes
		// by the hit transform.
		context.HitStats = ((context.HitboxIdentifier == null) ? null : context.HitboxIdentifier.Stats) ?? RefTrackedBehavior<EntityStats>.GetByTransform(context.HitInfo.Transform);
		if (DebugNode)
		{
			UnityEngine.Debug.Log("Applying hitboxidentifier " + context.HitboxIdentifier.GetIsNullString() + " stats " + context.HitStats.GetIsNullString());
		}
		if (!(context.HitStats != null))
		{
			return;
		}
		_effectSource.EntitySource = context.SourceEntity;
		_effectSource.Location = point;
		_effectSource.Normal = normal;
		_effectSource.HasLocation = true;
		// The push has a length of ImpactForce whatever the speed; for example, ImpactForce 10
		// always gives a 10-unit vector.
		_effectSource.Velocity = context.Velocity.normalized * ImpactForce;
		_effectSource.Hitbox = hitInfo.HitBox;
		float effectMultiplier = Multiplier;
		float magnitude = (point - context.SourcePosition).magnitude;
		// The curve is evaluated at the raw world distance from SourcePosition; for example, a hit
		// 25 units away reads the curve at 25.
		effectMultiplier *= DistanceFalloffMultiplier.Evaluate(magnitude);
		if (context.EntityEffects == null)
		{
			return;
		}
		for (int i = 0; i < context.EntityEffects.Count; i++)
		{
			// The absolute value makes negative changes such as damage count by their size.
			float impactPercentage = Mathf.Abs(context.EntityEffects[i].Apply(context.HitStats, _effectSource, hitInfo.HitBox, effectMultiplier));
			// Only a strictly larger value replaces the record, so with 0.1 then 0.3 the second
			// effect wins, and on a tie the first one stays.
			if (context.MaxStatImpactPercentage < impactPercentage)
			{
				context.MaxStatImpactKey = context.EntityEffects[i].GetEffectKey();
				context.MaxStatImpactPercentage = impactPercentage;
			}
		}
	}

	public override void ImpactClient(ImpactDataContext context)
	{
		HitInfo hitInfo = context.HitInfo;
		Vector3 point = hitInfo.Point;
		Vector3 normal = hitInfo.Normal;
		context.HitStats = ((context.HitboxIdentifier == null) ? null : context.HitboxIdentifier.Stats) ?? RefTrackedBehavior<EntityStats>.GetByTransform(context.HitInfo.Transform);
		if (context.HitStats != null)
		{
			_effectSource.EntitySource = context.SourceEntity;
			_effectSource.Location = point;
			_effectSource.Normal = normal;
			_effectSource.HasLocation = true;
			_effectSource.Velocity = context.Velocity.normalized * ImpactForce;
			_effectSource.Hitbox = hitInfo.HitBox;
			if (context.EntityEffects != null)
			{
				for (int i = 0; i < context.EntityEffects.Count; i++)
				{
					// Unlike the server path, there is no falloff here and the sign of the result
					// is kept.
					float impactPercentage = context.EntityEffects[i].Apply(context.HitStats, _effectSource, hitInfo.HitBox, Multiplier);
					if (context.MaxStatImpactPercentage < impactPercentage)
					{
						context.MaxStatImpactKey = context.EntityEffects[i].GetEffectKey();
						context.MaxStatImpactPercentage = impactPercentage;
					}
				}
			}
		}
		else
		{
			// With no stats found, a standard hit still reports 0.2 and any other result reports
			// 0.
			context.MaxStatImpactPercentage = ((context.ImpactResponse != ECastImpactResult.Standard) ? 0f : 0.2f);
		}
	}
}
