// Stand-in for Colorful FX (camera image effects): MonoBehaviours that keep their settings; nothing is drawn.
using UnityEngine;

namespace Colorful
{
	public class Levels : MonoBehaviour
	{
		public Vector3 InputL = new Vector3(0f, 1f, 255f);
		public Vector3 InputR = new Vector3(0f, 1f, 255f);
		public Vector3 InputG = new Vector3(0f, 1f, 255f);
		public Vector3 InputB = new Vector3(0f, 1f, 255f);
		public Vector2 OutputL = new Vector2(0f, 255f);
		public Vector2 OutputR = new Vector2(0f, 255f);
		public Vector2 OutputG = new Vector2(0f, 255f);
		public Vector2 OutputB = new Vector2(0f, 255f);
	}

	public class BrightnessContrastGamma : MonoBehaviour
	{
		public float Contrast;
		public Vector3 ContrastCoeff = new Vector3(0.5f, 0.5f, 0.5f);
	}

	public class Vintage : MonoBehaviour
	{
		public enum InstragramFilter
		{
			None,
			Toaster,
		}

	}

	public class VintageFast : MonoBehaviour
	{
		public Vintage.InstragramFilter Filter;
		public float Amount = 1f;
	}

	public class Technicolor : MonoBehaviour
	{
		public float Exposure = 4f;
		public Vector3 Balance = new Vector3(0.25f, 0.25f, 0.25f);
		public float Amount = 0.5f;
	}

	public class AnalogTV : MonoBehaviour
	{
		public float NoiseIntensity = 0.5f;
		public float ScanlinesIntensity = 2f;
		public int ScanlinesCount = 768;
		public float Distortion = 0.2f;
		public float CubicDistortion = 0.6f;
		public float Scale = 0.8f;
	}
}
