// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer, TrailRenderer, ParticleSystemRenderer): settings kept, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] _materials = new Material[0];
		private MaterialPropertyBlock _block;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
		}

		/// <summary>The renderer's own array (as in Unity, callers writing into it without assigning back change nothing there; here they do).</summary>
		public Material[] sharedMaterials { get { return _materials; } set { _materials = value ?? new Material[0]; } }
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) { _block = null; return; }
			_block = new MaterialPropertyBlock(); _block.CopyFrom(properties);
		}

		/// <summary>World bounds of the mesh (from the MeshFilter) under this transform, or a point at the position.</summary>
		public virtual Bounds bounds { get { return WorldBounds(LocalMeshBounds()); } }

		internal virtual Bounds? LocalMeshBounds()
		{
			var mf = GetComponent<MeshFilter>();
			return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : (Bounds?)null;
		}

		internal Bounds WorldBounds(Bounds? local)
		{
			if (local == null) return new Bounds(transform.position, Vector3.zero);
			var m = transform.localToWorldMatrix;
			Bounds lb = local.Value;
			var result = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				var c = new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z);
				result.Encapsulate(m.MultiplyPoint3x4(c));
			}
			return result;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }
		internal override Bounds? LocalMeshBounds() { return sharedMesh != null ? sharedMesh.bounds : (Bounds?)null; }

		/// <summary>No skinning runs here: the snapshot is the bind-pose mesh.</summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (sharedMesh == null) return;
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = sharedMesh.normals;
			mesh.tangents = sharedMesh.tangents;
			mesh.uv = sharedMesh.uv;
			mesh.colors = sharedMesh.colors;
			mesh.subMeshCount = sharedMesh.subMeshCount;
			for (int i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
			mesh.RecalculateBounds();
		}
	}

	public class LineRenderer : Renderer
	{
		public void SetPositions(Vector3[] positions) { }
	}

	public class TrailRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }
}
