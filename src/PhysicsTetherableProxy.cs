/*
 * Components that let an object act as a tether end. Two expose a rigidbody, a tether point and a
 * network view for force handling. The other two only provide the transform and offset that
 * PhysicsTetherProxy draws from, and the player proxy uses the render manager's renderer transform
 * instead of its own.
 */
using UnityEngine;


[SDKScript]
public class PhysicsTetherablePlayer : HurtMonoBehavior, IPhysicsTetherable
{
	public Vector3 TetherPosition;
	
	public float ForceMultiplier = 0.1f;
	
	public Rigidbody Rigidbody;
	
	private EntityReferenceCache _refCache;
	
	public void Awake()
	{
		// The cache must sit on the same object, since NotifyForce reads its Motor.
		_refCache = GetComponent<EntityReferenceCache>();
	}

	public Rigidbody GetRigidbody()
	{
		return Rigidbody;
	}

	public Vector3 GetTetherPosition()
	{
		return TetherPosition;
	}
	
	public HNetworkView GetNetworkView()
	{
		return networkView;
	}

	/// <summary>
	/// The force is scaled before it reaches the player's motor, so with the default 0.1 a force of
	/// (0,50,0) becomes (0,5,0).
	/// </summary>
	public void NotifyForce(Vector3 tetherableForce)
	{
		_refCache.Motor.ApplyForce(tetherableForce * ForceMultiplier);
	}
}

[SDKScript]
public class PhysicsTetherableProxy : HurtMonoBehavior, IPhysicsTetherableProxy
{
	public Vector3 TransformOffset;
	
	public Transform GetVisualTransform()
	{
		return this.transform;
	}
	
	public Vector3 GetTransformOffset()
	{
		return TransformOffset;
	}
}

[SDKScript]
public class PhysicsTetherableProxyPlayer : HurtMonoBehavior, IPhysicsTetherableProxy
{
	public Vector3 TransformOffset;
	
	private EntityReferenceCache RefCache;
	public void Awake()
	{
		RefCache = GetComponent<EntityReferenceCache>();
	}
	
	public Transform GetVisualTransform()
	{
		return RefCache.RenderManager.RendererTransform;
	}
	
	public Vector3 GetTransformOffset()
	{
		return TransformOffset;
	}
}

[SDKScript]
public class PhysicsTetherableRigidbody : HurtMonoBehavior, IPhysicsTetherable
{
	public Vector3 TetherPosition;
	public Rigidbody Rigidbody;

	public Rigidbody GetRigidbody()
	{
		return Rigidbody;
	}

	public Vector3 GetTetherPosition()
	{
		return TetherPosition;
	}
	
	public HNetworkView GetNetworkView()
	{
		return networkView;
	}

	public void NotifyForce(Vector3 tetherableForce)
	{
		//Unused
	}
}
