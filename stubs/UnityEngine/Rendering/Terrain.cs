// Stand-in for UnityEngine.Terrain, TerrainData, TerrainCollider, SplatPrototype and TreePrototype (Unity engine API): settings kept; heights sampled for real from the height map.
namespace UnityEngine
{
	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
		public float treeDistance { get; set; } = 5000f;
		public float treeBillboardDistance { get; set; } = 50f;
		public float treeCrossFadeLength { get; set; } = 5f;
		public float heightmapPixelError { get; set; } = 5f;
		public float detailObjectDensity { get; set; } = 1f;
		public float detailObjectDistance { get; set; } = 80f;
		public float basemapDistance { get; set; } = 1000f;
		public bool collectDetailPatches { get; set; } = true;
		public bool drawTreesAndFoliage { get; set; } = true;

		public Vector3 GetPosition() { return transform.position; }
		public void Flush() { }
		public static void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }

		/// <summary>Height above the terrain's origin at a world point, interpolated bilinearly from the height map.</summary>
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			Vector3 local = worldPosition - GetPosition();
			return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
		}
	}

	public sealed class TerrainData : Object
	{
		private float[,] _heights = new float[1, 1];
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public float thickness { get; set; } = 1f;
		public int alphamapResolution { get; set; } = 512;
		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];
		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
		public Bounds bounds { get { return new Bounds(size * 0.5f, size); } }
		public void RefreshPrototypes() { }

		internal float GetInterpolatedHeight(float x, float y)
		{
			int n = _heights.GetLength(0) - 1;
			if (n <= 0) return _heights[0, 0] * size.y;
			float fx = Mathf.Clamp01(x) * n, fy = Mathf.Clamp01(y) * n;
			int x0 = Mathf.Min((int)fx, n - 1), y0 = Mathf.Min((int)fy, n - 1);
			float tx = fx - x0, ty = fy - y0;
			float h = Mathf.Lerp(Mathf.Lerp(_heights[y0, x0], _heights[y0, x0 + 1], tx), Mathf.Lerp(_heights[y0 + 1, x0], _heights[y0 + 1, x0 + 1], tx), ty);
			return h * size.y;
		}
	}

	public sealed class SplatPrototype { }

	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}
}
