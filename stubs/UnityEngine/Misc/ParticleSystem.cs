// Stand-in for UnityEngine.ParticleSystem and its modules (Unity engine API): settings kept, emitted particles counted, nothing simulated or drawn.
namespace UnityEngine
{
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public sealed class ParticleSystem : Component
	{
		/// <summary>Module settings live here; the module structs are views onto it, so writes through a copy stick, as in Unity.</summary>
		internal sealed class Settings
		{
			public float duration = 5f;
			public int maxParticles = 1000;
			public ParticleSystemSimulationSpace simulationSpace;
			public MinMaxCurve startSpeed = new MinMaxCurve(5f), startSize = new MinMaxCurve(1f), startLifetime = new MinMaxCurve(5f);
			public MinMaxGradient startColor = new MinMaxGradient(Color.white);
			public bool emissionEnabled = true;
			public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public Vector3 box = Vector3.one;
		}

		private readonly Settings _settings = new Settings();
		private bool _playing;

		public bool isPlaying { get { return _playing; } }
		public int particleCount { get; private set; }
		public MainModule main { get { return new MainModule(_settings); } }
		public EmissionModule emission { get { return new EmissionModule(_settings); } }
		public ShapeModule shape { get { return new ShapeModule(_settings); } }

		/// <summary>
		/// Play() and Stop() here touch only this system, while in Unity they default to
		/// withChildren true and also act on child systems. Playing emits nothing: particleCount
		/// changes only through Emit and Clear, never through rateOverTime or particle lifetimes.
		/// </summary>
		public void Play() { _playing = true; }
		public void Play(bool withChildren) { Play(); if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps._playing = true; }
		public void Stop() { _playing = false; }
		public void Stop(bool withChildren) { Stop(); if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps._playing = false; }
		public void Clear() { particleCount = 0; }
		/// <summary>
		/// Adds a count floored at zero and caps the total at maxParticles. With the default cap,
		/// 990 plus 50 gives 1000. The count never drops on its own, as it would in Unity when
		/// particles expire.
		/// </summary>
		public void Emit(int count) { particleCount = Mathf.Min(_settings.maxParticles, particleCount + Mathf.Max(0, count)); }
		/// <summary>
		/// The emit parameters are ignored here, whereas Unity applies their position, velocity,
		/// size, lifetime and colour overrides to the emitted particles.
		/// </summary>
		public void Emit(EmitParams emitParams, int count) { Emit(count); }

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
			public float startLifetime { get; set; }
			public Color32 startColor { get; set; }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			/// <summary>Constant curves only: the constant (the upper one of two).</summary>
			public float Evaluate(float time) { return constantMax; }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { colorMin = color; colorMax = color; }
			public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public Color Evaluate(float time) { return colorMax; }
		}

		public struct MainModule
		{
			private readonly Settings _s;
			internal MainModule(Settings s) { _s = s; }
			public float duration { get { return _s.duration; } set { _s.duration = value; } }
			public int maxParticles { get { return _s.maxParticles; } set { _s.maxParticles = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return _s.simulationSpace; } set { _s.simulationSpace = value; } }
			public MinMaxGradient startColor { get { return _s.startColor; } set { _s.startColor = value; } }
			public float startSpeedMultiplier { get { return _s.startSpeed.constantMax; } set { _s.startSpeed = new MinMaxCurve(value); } }
			public float startSizeMultiplier { get { return _s.startSize.constantMax; } set { _s.startSize = new MinMaxCurve(value); } }
			public float startLifetimeMultiplier { get { return _s.startLifetime.constantMax; } set { _s.startLifetime = new MinMaxCurve(value); } }
		}

		public struct EmissionModule
		{
			private readonly Settings _s;
			internal EmissionModule(Settings s) { _s = s; }
			public bool enabled { get { return _s.emissionEnabled; } set { _s.emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return _s.rateOverTime; } set { _s.rateOverTime = value; } }
		}

		public struct ShapeModule
		{
			private readonly Settings _s;
			internal ShapeModule(Settings s) { _s = s; }
			public ParticleSystemShapeType shapeType { get { return _s.shapeType; } set { _s.shapeType = value; } }
			public Vector3 box { get { return _s.box; } set { _s.box = value; } }
		}
	}
}
