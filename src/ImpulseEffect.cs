using UnityEngine;

/// <summary>
/// Responsible for managing impulse projectile effect nodes within a serializable structure
/// </summary>
[SDKScript(Full=true)]
public class ImpulseEffect 
{
	/// <summary>
	/// Base node does nothing; subclasses override it.
	/// </summary>
	public virtual void Trigger(ImpulseEffectContext context)
	{

	}
}
