/*
 * On clients, adds a low-pass and a high-pass filter to this object. On each slow update it sets
 * their cutoffs from the distance to the focused player, mapping that distance through each
 * filter's curve and interpolating between the filter's Min and Max.
 */
using UnityEngine;

public class DistanceGunfireFilter : SlowUpdater
{
    public AnimationCurve LowpassCurve;
    public AnimationCurve HighpassCurve;

    public float LowpassMax = 3000;
    public float LowpassMin = 0;
    public float HighpassMax = 20000;
    public float HighpassMin = 50000;

    private SEF_lowpass _lowpassFilter;
    private AudioHighPassFilter _highpassFilter;
    private Transform _transform;

    public override void Start()
    {
        base.Start();
        if (uLink.Network.isServer)
        {
            Destroy(this);
        }
        _transform = transform;
        _lowpassFilter = gameObject.AddComponent<SEF_lowpass>();
        _highpassFilter = gameObject.AddComponent<AudioHighPassFilter>();
        _lowpassFilter.resonance = 1.414f;
    }

    public override float SlowUpdate(float tickSizes)
    {
        var player = GameManager.Instance.FocusedPlayer;
        if (player == null || _transform == null)
        {
            return 2f;
        }
        var distance = Vector3.Distance(player.transform.position, _transform.position);
        // Lerp clamps the curve output to 0–1. With the defaults, a curve value of 0.5 gives a
        // low-pass cutoff of 1500, truncated to int.
        _lowpassFilter.cutoffFrequency = (int)Mathf.Lerp(LowpassMin, LowpassMax, LowpassCurve.Evaluate(distance));

        _highpassFilter.cutoffFrequency = Mathf.Lerp(HighpassMin, HighpassMax, HighpassCurve.Evaluate(distance));
        return 3f;
    }
}
