// Stand-in for UnityEngine.Collider and its kinds, PhysicMaterial and CharacterController (Unity engine API): shapes kept; no physics world, so nothing is ever hit and CharacterController.Move moves freely.
namespace UnityEngine
{
	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

	[System.Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class PhysicMaterial : Object
	{
		public float bounciness { get; set; }
		public PhysicMaterialCombine bounceCombine { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World bounds of the shape (a point at the position for shapes without a size).</summary>
		public Bounds bounds { get { return WorldBounds(LocalBounds()); } }
		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		internal Bounds WorldBounds(Bounds lb)
		{
			var m = transform.localToWorldMatrix;
			var result = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
			return result;
		}

		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		/// <summary>No collision geometry is tested here: the ray misses.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default(RaycastHit); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
		public int direction { get; set; } = 1;
		internal override Bounds LocalBounds()
		{
			var s = Vector3.one * radius * 2f;
			s[direction] = Mathf.Max(height, radius * 2f);
			return new Bounds(center, s);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds(); }
	}

	public class TerrainCollider : Collider
	{
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public bool detectCollisions { get; set; } = true;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }

		/// <summary>Nothing blocks the motion here: the transform moves by the full offset.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
			isGrounded = false;
			return CollisionFlags.None;
		}
	}

	public class ControllerColliderHit
	{
		public Vector3 normal { get; internal set; }
	}
}
