/*
 * Drives a light and its emissive material from one intensity. SlowUpdate recomputes a time-of-day
 * multiplier from TimeCurve and, when flicker is on, switches the light off at random intervals.
 * ProcessBlock pushes the resulting emission state and strength into renderer properties.
 */
using UnityEngine;

[SDKScript(InheritOveride = "SlowUpdaterRefTracked<LevelLight>")]
[StripComponentOnServer]
[DisallowMultipleComponent]
public class LevelLight : SlowUpdaterRefTracked<LevelLight>, IOnChildRenderReceiver
{
    public bool Flicker;

    public float FlickerSpeed = 1.0f;

    [Range(0.0f, 1.0f)]
    public float FlickerAmount = 0.7f;

    public bool TimeScale;

    public AnimationCurve TimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

    private float _timeMultiplier = 1.0f;

    public float EmissiveStrength = 1.0f;

    private Light _light;

    private float _lightCacheIntensity;

    /// <summary>
    /// The cached base intensity times the time-of-day multiplier; Enabled is false whenever this
    /// is 0 or a flicker roll has switched the light off.
    /// </summary>
    private float Intensity { get { return _lightCacheIntensity * _timeMultiplier; } }

    private float _lastFlicker;

    private bool _flickerEnabled = true;

    private bool Enabled { get { return _flickerEnabled && Intensity > 0; } }

    public void Awake()
    {
        _light = GetComponentInChildren<Light>();
        if (_light)
        {
            _lightCacheIntensity = _light.intensity;
        }
        else
        {
            // Without a child light the base intensity is 1, so emission still follows the time
            // curve.
            _lightCacheIntensity = 1;
        }
    }

    public void UpdateFlicker()
    {
        if (_light)
        {
            // The state is applied before the flicker roll below, so a new roll shows on the next
            // tick.
            _light.enabled = Enabled;
            _light.intensity = Intensity;
        }

        if (!Flicker)
        {
            // Turning Flicker off restores the light on the next tick.
            _flickerEnabled=true;
            return;
        }

        float t = Time.time;
        if (t < _lastFlicker + FlickerSpeed)
        {
            return;
        }

        float random = UnityEngine.Random.value;
        // A roll holds for FlickerSpeed seconds and keeps the light on only when the draw exceeds
        // FlickerAmount, so 0.7 leaves it on for about 30% of rolls.
        _flickerEnabled = random > FlickerAmount;

        _lastFlicker = t;
    }

    public override float SlowUpdate(float tickSizes)
    {
        UpdateFlicker();

        if (!TimeScale)
        {
            // Returns 1 when time scaling is off or there is no TimeManager, and 2 after updating
            // the multiplier.
            return 1f;
        }

        if (!TimeManager.HasInstance())
        {
            return 1f;
        }

        // Biased time is divided by 24, so 18 looks up 0.75 on TimeCurve.
        float time = TimeManager.Instance.GetBiasedTime() / 24f;
        _timeMultiplier = TimeCurve.Evaluate(time);

        return 2f;
    }

    public void ProcessBlock(MaterialPropertyBlock block)
    {
        block.SetFloat("_EmissionEnabled", Enabled ? 1 : 0);
        block.SetFloat("_EmissiveStrength", EmissiveStrength * Intensity);
    }
}
