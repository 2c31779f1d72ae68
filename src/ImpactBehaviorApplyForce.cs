/*
 * On the server, pushes the hit object when its layer is in LayerMask. Characters with a velocity
 * provider get a fixed force. Other non-kinematic rigidbodies get the static force plus a
 * mass-scaled force at the hit point.
 */
using UnityEngine;

public class ImpactBehaviorApplyForce : BaseImpactBehavior
{
	public float AddUpForce = 0.5f;

	public LayerMask LayerMask;

	public float ForceAmountMassCoeficient;

	public float ForceAmountStatic = 300f;

	public ForceMode ForceMode = ForceMode.Impulse;

	public bool ApplyForceAtNormal;

	public override void ImpactServer(ImpactDataContext context)
	{
		int layer = context.HitInfo.Layer;
		int mask = LayerMask.value;
		// Setting the layer's bit leaves the mask unchanged only if that bit is already set; for
		// example, mask 0b0101 with layer 1 becomes 0b0111, so the hit is skipped.
		if ((mask | (1 << layer)) != mask)
		{
			return;
		}
		Vector3 forceDirection = (ApplyForceAtNormal ? context.HitInfo.Normal : (context.Velocity + Vector3.up * AddUpForce).normalized);
		if (context.HitboxIdentifier != null && context.HitStats != null)
		{
			IVelocityProvider velocityProvider = context.HitInfo.Transform.gameObject.GetComponentByInterface<IVelocityProvider>();
			if (velocityProvider != null)
			{
				velocityProvider.ApplyForce(forceDirection * ForceAmountStatic);
				// Returning here means a velocity provider never also gets a rigidbody force.
				return;
			}
		}
		Rigidbody rigidbody = ((!(context.HitStats == null)) ? context.HitStats.GetComponent<Rigidbody>() : context.HitInfo.Transform.GetComponentInAncestors<Rigidbody>());
		if (!(rigidbody == null) && !rigidbody.isKinematic)
		{
			// For example, mass 80 with a coefficient of 2 and the default static force gives 300
			// + 160 = 460.
			float massForce = rigidbody.mass * ForceAmountMassCoeficient;
			rigidbody.AddForceAtPosition(forceDirection * (ForceAmountStatic + massForce), context.HitInfo.Point, ForceMode);
		}
	}
}
