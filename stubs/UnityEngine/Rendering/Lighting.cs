// Stand-in for UnityEngine.Light, Projector, ReflectionProbe, LODGroup/LOD and WindZone (Unity engine API): settings kept, nothing lit or drawn.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float spotAngle { get; set; } = 30f;
	}

	public sealed class Projector : Behaviour
	{
		public Material material { get; set; }
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
		public Texture texture { get; set; }
	}

	public struct LOD
	{
		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers;
		}

		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;
	}

	public class LODGroup : Component
	{
		private LOD[] _lods = new LOD[0];
		public void SetLODs(LOD[] lods) { _lods = (LOD[])lods.Clone(); }
		public LOD[] GetLODs() { return (LOD[])_lods.Clone(); }
		/// <summary>
		/// Empty in this stub, whereas Unity recomputes the group's bounding volume from its
		/// renderers.
		/// </summary>
		public void RecalculateBounds() { }
	}

	public class WindZone : Component
	{
		public float windMain { get; set; } = 1f;
		public float windTurbulence { get; set; } = 1f;
		public float windPulseMagnitude { get; set; } = 0.5f;
		public float windPulseFrequency { get; set; } = 0.01f;
	}
}
