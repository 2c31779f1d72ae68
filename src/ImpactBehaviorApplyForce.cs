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
		int value = LayerMask.value;
		// OR-ing the layer bit into the mask leaves it unchanged only when the bit is already set,
		// so layers outside the mask are ignored.
		if ((value | (1 << layer)) != value)
		{
			return;
		}
		Vector3 vector = (ApplyForceAtNormal ? context.HitInfo.Normal : (context.Velocity + Vector3.up * AddUpForce).normalized);
		if (context.HitboxIdentifier != null && context.HitStats != null)
		{
			// An entity that controls its own movement gets a fixed force instead of rigidbody
			// physics, with no mass term.
			IVelocityProvider component = context.HitInfo.Transform.gameObject.GetComponentByInterface<IVelocityProvider>();
			if (component != null)
			{
				component.ApplyForce(vector * ForceAmountStatic);
				return;
			}
		}
		Rigidbody rigidbody = ((!(context.HitStats == null)) ? context.HitStats.GetComponent<Rigidbody>() : context.HitInfo.Transform.GetComponentInAncestors<Rigidbody>());
		if (!(rigidbody == null) && !rigidbody.isKinematic)
		{
			// Force grows with mass, for example 300 plus 50 kg times 2 gives 400 along the
			// direction.
			float num = rigidbody.mass * ForceAmountMassCoeficient;
			rigidbody.AddForceAtPosition(vector * (ForceAmountStatic + num), context.HitInfo.Point, ForceMode);
		}
	}
}
