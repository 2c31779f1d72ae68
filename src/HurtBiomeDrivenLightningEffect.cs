/*
 * Flashes a light and plays thunder at random intervals while the biome weight is positive.
 */
using UnityEngine;

public class HurtBiomeDrivenLightningEffect : HurtBiomClientEffectBase
{
	[Header("Lightning")] public Light Light;
	public Color32 LightColor;
	public AnimationCurve LightIntensityCurve;
	[Header("Thunder")] public ImpulseSoundConfig Thunder;
	/// <summary>
	/// Maps the incoming biome weight; the default single-key curve evaluates to 1 for every input.
	/// </summary>
	public AnimationCurve WeightCurve = new AnimationCurve(new Keyframe(0f, 1f));
	public Vector2 Frequency = new Vector2(60f, 120f);
	public float LightDuration = 5f;
	public float LightIntensityMultiplier = 1f;
	public Vector2 ThunderDelay = new Vector2(1f, 5f);
	public float InsideVolumeMultiplier = 0.5f;

	private float _lightningTimer = 0f;
	private float _weight = 0f;

	public void Awake()
	{
		SetWeight(0f);
		Light.intensity = 0f;
	}

	public void OnEnable()
	{
		_lightningTimer = UnityEngine.Random.Range(Frequency.x, Frequency.y);
	}

	public override void SetWeight(float weight)
	{
		_weight = WeightCurve.Evaluate(weight);
	}

	public void Update()
	{
		_lightningTimer -= Time.deltaTime;
		// The timer keeps counting down while the weight is zero, so a strike can start on the
		// first frame the weight turns positive.
		if (_weight > 0f && _lightningTimer <= 0f)
		{
			 _lightningTimer = UnityEngine.Random.Range(Frequency.x, Frequency.y);
			 StartCoroutine(Strike());
		}
		Light.enabled = Light.intensity > 0f;
	}

	private System.Collections.IEnumerator Strike()
	{
		float t = Time.time;
		float endT = t + LightDuration;
		float thunderT = t + UnityEngine.Random.Range(ThunderDelay.x, ThunderDelay.y);
		bool hasThunder = false;
		Light.color = LightColor;
		while (true)
		{
			t = Time.time;
			// The strike ends only once the thunder has played, so a thunder delay longer than
			// LightDuration keeps the loop running with the curve held at its end.
			if (Time.time >= endT)
			{
				if (hasThunder)
				{
				    Light.intensity = 0f;
				    break;
				}
			}
			// Runs from 0 to 1 over LightDuration and then stays at 1: with a duration of 5, a
			// frame 2.5 seconds in samples the curve at 0.5.
			var normalisedT = 1f - Mathf.Clamp01((endT - t) / LightDuration);
			var intensityCurve = LightIntensityCurve.Evaluate(normalisedT);
			var lightBrightness = intensityCurve * LightIntensityMultiplier * _weight;
			Light.intensity = lightBrightness;
			if (!hasThunder && t > thunderT)
			{
				Singleton<AudioManager>.Instance.Play(Thunder, Vector3.zero, true);
				hasThunder = true;
			}
		    yield return null;
		}
	}
}
