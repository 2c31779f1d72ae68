// Stand-in for UnityEngine.Terrain, TerrainData, TerrainCollider, SplatPrototype and TreePrototype (Unity engine API): settings kept.
// Nothing gives a terrain heights, so every terrain is flat at its own height.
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

		/// <summary>Height above the terrain's origin at a world point: the terrain is flat.</summary>
		public float SampleHeight(Vector3 worldPosition) { return 0f; }
	}

	public sealed class TerrainData : Object
	{
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public float thickness { get; set; } = 1f;
		public int alphamapResolution { get; set; } = 512;
		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];
		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
		public Bounds bounds { get { return new Bounds(size * 0.5f, size); } }
		public void RefreshPrototypes() { }
	}

	public sealed class SplatPrototype { }

	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}
}
