/*
 * Turns a torch's flames and light off during the day and on at night, and sometimes emits a burst
 * of sparks. Every SlowUpdate call returns 3.0, whether the torch is lit or not.
 */
using UnityEngine;

public class FireTorchClient : SlowUpdater
{
    private Light _light;
    public ParticleSystem Flames;
    public ParticleSystem Sparks;
    public ImpulseSoundConfig FireSound;

    public float LightIntensity = 1.3f;

    public float FlameEmissionRate = 30.0f;

    private TimeManager _timeManager;
    private AudioSourceSession _currentSession;

    public bool IsLit
    {
        // Derived from the shared TimeManager each time it is read, so the torch keeps no lit
        // state of its own.
        get { return !_timeManager.GetIsDay(); }
    }

    private void Awake()
    {
        _light = this.GetComponentInChildren<Light>();
        _timeManager = Singleton<TimeManager>.Instance;
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (IsLit == false)
        {
            Flames.EnableEmission(false);
            _light.intensity = 0.0f;
            return 3.0f;
        }

        var time = Time.time;

        // Perlin noise sampled at (t, t/2) changes smoothly over time. Sparks fire only when the
        // sample lands within 0.001 of 0.825, so a burst is rare and can't be predicted.
        var flickerModulation = Mathf.PerlinNoise(time, time / 2.0f);

        if (Mathf.Abs(flickerModulation - 0.825f) < 0.001f)
        {
            Sparks.Emit(50);
        }

        Flames.EnableEmission(true);
        _light.intensity = LightIntensity;
        return 3.0f;
    }
}
