/*
 * Eases biome fog toward target values and writes fog, ambient and reflection settings into
 * RenderSettings each frame, and turns camera post effects on or off to match the options. Start
 * finds the world camera's post-processing behaviour and profile, gets or adds bloom, motion blur,
 * scattering and occlusion components on this object, and subscribes to options and game state
 * changes. A game state change snaps the smoothed fog values to their targets.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;

public class PostEffectManager : Singleton<PostEffectManager>
{
	private PostProcessingProfile _currentProfile;
	private SENaturalBloomAndDirtyLens _bloom;
	private TOD_Rays _godRays;
	private AmplifyMotionEffect _motionBlur;
	private Material _skyboxMaterial;
	private PostProcessingBehaviour _postProcessingBehavior;
	private TOD_Scattering _scattering;
	private AmplifyOcclusionEffect _amplifyOcclusion;

	/// <summary>
	/// Smoothed fog values that Update eases toward the BiomeFog targets; RenderSettings receives
	/// these, not the targets.
	/// </summary>
	private Color _biomeFogColorActual;
	private float _biomeFogStartDistanceActual;
	private float _biomeFogEndDistanceActual;

	public float SkyboxFog { get; set; }
	/// <summary>
	/// Targets set from outside; fog eases toward them instead of jumping.
	/// </summary>
	public Color BiomeFogColor { get; set; }
	public float BiomeFogStartDistance { get; set; }
	public float BiomeFogEndDistance { get; set; }
	public AmbientMode AmbientMode { get; set; }
	public Color AmbientLight { get; set; }
	public float AmbientIntensity { get; set; }
	public Color AmbientSkyColor { get; set; }
	public Color AmbientEquatorColor { get; set; }
	public Color AmbientGroundColor { get; set; }
	public DefaultReflectionMode DefaultReflectionMode { get; set; }
	public float ReflectionIntensity { get; set; }

	/// <summary>
	/// When true, Update uses exponential fog with UnderwaterFogColor and UnderwaterDensity;
	/// otherwise linear biome fog at a fixed density of 0.01.
	/// </summary>
	public bool IsUnderwater = false;
	public Color UnderwaterFogColor;
	public float UnderwaterDensity;
	/// <summary>
	/// Fraction of the remaining gap per second. Example: 0.1 at 60 fps gives a lerp factor of
	/// about 0.00167 per frame, so about 9.5% of the gap closes each second.
	/// </summary>
	public float ChaseSpeed = 0.1f;

	public Material SkyboxMaterial
	{
		get { return _skyboxMaterial; }
		set { _skyboxMaterial = value; }
	}

	public void Start()
	{
		_postProcessingBehavior = Singleton<WorldCamera>.Instance.GetComponent<PostProcessingBehaviour>();
		_currentProfile = _postProcessingBehavior.profile;

		_motionBlur = gameObject.GetOrAddComponent<AmplifyMotionEffect>();
		_bloom = gameObject.GetOrAddComponent<SENaturalBloomAndDirtyLens>();
		// Fetched but never added, so it can be null; OnOptionsInvalidated checks for that.
		_godRays = gameObject.GetComponent<TOD_Rays>();
		_scattering = gameObject.GetOrAddComponent<TOD_Scattering>();
		_amplifyOcclusion = gameObject.GetOrAddComponent<AmplifyOcclusionEffect>();

		IsUnderwater = false;

		_motionBlur.enabled = true;

		if (!Singleton<WeaponCamera>.HasInstance())
		{
			Debug.LogWarning("No WeaponCamera found in scene!");
		}

		if (Singleton<OptionsManager>.HasInstance())
		{
			// Removed again in OnDestroy.
			Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
		}
		else
		{
			Debug.LogWarning("No OptionsManager found in scene!");
		}

		var gameManager = Singleton<GameManager>.Instance;
		gameManager.OnGameStateChange += OnGameStateChange;
	}

	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		// Snapping after a state change stops fog from easing over from old values.
		_biomeFogColorActual = BiomeFogColor;
        _biomeFogStartDistanceActual = BiomeFogStartDistance;
        _biomeFogEndDistanceActual = BiomeFogEndDistance;
	}

    public void SetSSAO(bool val)
	{
	}

	public void SetBloom(bool val)
	{
		_bloom.enabled = val;
	}

	public void SetAliasing(bool val)
	{
	}

	private void OnOptionsInvalidated(OptionsConfiguration config)
	{
		// The profile's own occlusion is always turned off and AmplifyOcclusion used instead, with
		// GBuffer normals under deferred rendering and camera normals otherwise.
		_currentProfile.ambientOcclusion.enabled = false;
		_amplifyOcclusion.enabled = config.SSAOOn;
		if (config.SSAOOn)
		{
			if (config.RenderingPath == OptionsConfiguration.ERenderPath.Deferred)
			{
				_amplifyOcclusion.ApplyMethod = AmplifyOcclusionBase.ApplicationMethod.Deferred;
				_amplifyOcclusion.PerPixelNormals = AmplifyOcclusionBase.PerPixelNormalSource.GBuffer;
			}
			else
			{
				_amplifyOcclusion.ApplyMethod = AmplifyOcclusionBase.ApplicationMethod.PostEffect;
				_amplifyOcclusion.PerPixelNormals = AmplifyOcclusionBase.PerPixelNormalSource.Camera;
			}
		}

		_currentProfile.antialiasing.enabled = config.AntiAliasingOn;
		
		_currentProfile.eyeAdaptation.enabled = config.EyeAdaptation;
		
		_bloom.enabled = config.BloomOn;
		
		_scattering.enabled = config.AtmosphericScattering;
		if (_godRays != null)
		{
			_godRays.enabled = config.GodRaysOn;
		}

		// The behaviour runs only if antialiasing or eye adaptation is on, since its occlusion is
		// always off.
		_postProcessingBehavior.enabled = (config.AntiAliasingOn || config.EyeAdaptation);
	}

	public void Update()
	{
		var delta = Time.deltaTime;

		_biomeFogColorActual = Color.Lerp(_biomeFogColorActual, BiomeFogColor, ChaseSpeed * delta);
		_biomeFogStartDistanceActual = Mathf.Lerp(_biomeFogStartDistanceActual, BiomeFogStartDistance, ChaseSpeed * delta);
		_biomeFogEndDistanceActual = Mathf.Lerp(_biomeFogEndDistanceActual, BiomeFogEndDistance, ChaseSpeed * delta);

		// Written every frame, so changes made elsewhere to these settings are overwritten on the
		// next frame.
		RenderSettings.skybox = SkyboxMaterial;
		RenderSettings.fog = true;
		RenderSettings.fogMode = IsUnderwater ? FogMode.Exponential : FogMode.Linear;
		RenderSettings.fogStartDistance = _biomeFogStartDistanceActual;
		RenderSettings.fogEndDistance = _biomeFogEndDistanceActual;
		RenderSettings.fogColor = IsUnderwater ? UnderwaterFogColor : _biomeFogColorActual;
		RenderSettings.fogDensity = IsUnderwater ? UnderwaterDensity : 0.01f;
		RenderSettings.ambientEquatorColor = AmbientEquatorColor;
		RenderSettings.ambientGroundColor = AmbientGroundColor;
		RenderSettings.ambientIntensity = AmbientIntensity;
		RenderSettings.ambientLight = AmbientLight;
		RenderSettings.ambientSkyColor = AmbientSkyColor;
		RenderSettings.ambientMode = AmbientMode;
		RenderSettings.reflectionIntensity = ReflectionIntensity;
		RenderSettings.defaultReflectionMode = DefaultReflectionMode;
	}

	/// <summary>
	/// The listener is removed only if OptionsManager still exists.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();

		if (Singleton<OptionsManager>.HasInstance())
		{
			Singleton<OptionsManager>.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
		}
	}
}
