// Stand-in for UnityEngine.Mesh, MeshFilter, CombineInstance and BoneWeight (Unity engine API): mesh data kept and combined for real, bounds computed.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Vertex channels and the index array of each sub-mesh are kept as real data. The triangles
	/// setter replaces every sub-mesh with one, and bounds, normals and combined meshes are
	/// computed from the stored arrays. Unlike Unity, no call here checks indices against the
	/// vertex count.
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private List<int[]> _subMeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int vertexCount { get { return _vertices.Length; } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public Bounds bounds { get; set; }
		private readonly Dictionary<int, List<Vector4>> _uvChannels = new Dictionary<int, List<Vector4>>();

		public int subMeshCount
		{
			get { return _subMeshes.Count; }
			set { while (_subMeshes.Count < value) _subMeshes.Add(new int[0]); if (value >= 0 && _subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value); }
		}

		/// <summary>All sub-meshes' indices, concatenated.</summary>
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (var s in _subMeshes) all.AddRange(s); return all.ToArray(); }
			set { _subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; RecalculateBounds(); }
		}

		public int[] GetTriangles(int submesh) { return (int[])_subMeshes[submesh].Clone(); }
		/// <summary>
		/// Unlike Unity, which rejects a submesh index at or past subMeshCount, this stub adds
		/// empty sub-meshes up to that index. It also leaves bounds as they were, where Unity
		/// recalculates them by default.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) { if (submesh >= subMeshCount) subMeshCount = submesh + 1; _subMeshes[submesh] = (int[])triangles.Clone(); }
		public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }
		public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
		public void SetTangents(List<Vector4> inTangents) { tangents = inTangents.ToArray(); }
		public void SetUVs(int channel, List<Vector2> uvs)
		{
			if (channel == 0) uv = uvs.ToArray();
			var l = new List<Vector4>(); foreach (var u in uvs) l.Add(new Vector4(u.x, u.y, 0f, 0f)); _uvChannels[channel] = l;
		}

		public void Clear()
		{
			_vertices = new Vector3[0]; _subMeshes = new List<int[]> { new int[0] }; normals = new Vector3[0]; tangents = new Vector4[0];
			uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; boneWeights = new BoneWeight[0]; _uvChannels.Clear(); bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Face normals accumulated per vertex, then normalised.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[_vertices.Length];
			foreach (var s in _subMeshes)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					var f = Vector3.Cross(_vertices[s[i + 1]] - _vertices[s[i]], _vertices[s[i + 2]] - _vertices[s[i]]);
					n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}

		/// <summary>
		/// Unlike Unity, which computes tangents from normals and UVs, this only gives the mesh one
		/// zeroed tangent per vertex.
		/// </summary>
		public void RecalculateTangents() { if (tangents.Length != _vertices.Length) tangents = new Vector4[_vertices.Length]; }

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }

		/// <summary>Appends the sources' vertices (moved by their matrices when asked) and indices, as one sub-mesh or one per source.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var tans = new List<Vector4>();
			var cols = new List<Color>(); var weights = new List<BoneWeight>(); var subs = new List<int[]>(); var merged = new List<int>();
			foreach (var ci in combine)
			{
				var m = ci.mesh;
				if (m == null) continue;
				int offset = verts.Count;
				foreach (var v in m._vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
				if (m.normals.Length == m._vertices.Length) foreach (var v in m.normals) norms.Add(useMatrices ? ci.transform.MultiplyVector(v).normalized : v);
				if (m.uv.Length == m._vertices.Length) uvs.AddRange(m.uv);
				if (m.tangents.Length == m._vertices.Length) tans.AddRange(m.tangents);
				if (m.colors.Length == m._vertices.Length) cols.AddRange(m.colors);
				if (m.boneWeights.Length == m._vertices.Length) weights.AddRange(m.boneWeights);
				var src = m._subMeshes[Mathf.Clamp(ci.subMeshIndex, 0, m._subMeshes.Count - 1)];
				var idx = new int[src.Length];
				for (int i = 0; i < src.Length; i++) idx[i] = src[i] + offset;
				if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
			}
			_vertices = verts.ToArray();
			normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
			uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
			tangents = tans.Count == verts.Count ? tans.ToArray() : new Vector4[0];
			colors = cols.Count == verts.Count ? cols.ToArray() : new Color[0];
			boneWeights = weights.Count == verts.Count ? weights.ToArray() : new BoneWeight[0];
			_subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
			RecalculateBounds();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
		public float weight0 { get; set; }
		public float weight1 { get; set; }
		public float weight2 { get; set; }
		public float weight3 { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		private Mesh _mesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
	}
}
