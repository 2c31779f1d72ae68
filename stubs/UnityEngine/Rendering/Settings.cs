// Stand-in for Unity's display and quality settings (Screen, Resolution, Display, Cursor, Graphics, QualitySettings,
// RenderSettings, SystemInfo, Gizmos): properties keep their values, nothing is shown; SetQualityLevel keeps no level
// (there are no quality presets), and Blit and the Gizmos draw calls do nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Resolution, screen, cursor and quality values live in static fields or auto-properties. Only
	/// SetResolution changes the current resolution, and the mode list is handed out as a copy.
	/// </summary>
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	/// <summary>A headless screen with three modes, the largest last: 1920x1080 at 60 Hz until SetResolution changes it.</summary>
	public static class Screen
	{
		private static Resolution _current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		private static readonly Resolution[] _modes =
		{
			new Resolution { width = 800, height = 600, refreshRate = 60 },
			new Resolution { width = 1280, height = 800, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		public static int width { get { return _current.width; } }
		public static int height { get { return _current.height; } }
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get { return _current; } }
		public static Resolution[] resolutions { get { return (Resolution[])_modes.Clone(); } }

		/// <summary>
		/// The new size and fullScreen take effect at once here, whereas Unity applies a resolution
		/// switch only after the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			_current = new Resolution { width = width, height = height, refreshRate = _current.refreshRate };
			fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display[] displays { get; } = { new Display() };
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class Graphics
	{
		/// <summary>
		/// Unlike Unity, which draws the source into dest, these overloads leave dest and
		/// RenderTexture.active unchanged.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class QualitySettings
	{
		public static void SetQualityLevel(int index) { }
		public static int vSyncCount { get; set; }
		public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
		public static int masterTextureLimit { get; set; }
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static bool realtimeReflectionProbes { get; set; } = true;
		public static int maxQueuedFrames { get; set; } = 2;
		public static float lodBias { get; set; } = 1f;
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
		public static Color ambientSkyColor { get; set; }
		public static Color ambientEquatorColor { get; set; }
		public static Color ambientGroundColor { get; set; }
		public static float ambientIntensity { get; set; } = 1f;
		public static AmbientMode ambientMode { get; set; }
		public static Material skybox { get; set; }
		public static float reflectionIntensity { get; set; } = 1f;
		public static DefaultReflectionMode defaultReflectionMode { get; set; }
		public static Cubemap customReflection { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
	}

	public static class SystemInfo
	{
		/// <summary>Physical memory in megabytes, as the runtime reports it.</summary>
		public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static bool supportsImageEffects { get { return false; } }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
