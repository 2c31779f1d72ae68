/*
 * Builds a custom rolloff curve on first use and caches it on the asset. It then applies that
 * curve, the max distance and a spread taken from Directionality to each AudioSource passed in.
 * Later edits to MinDistance or MaxDistance do not rebuild a curve that already exists.
 */
using System;
using UnityEngine;

[SDKScript(Full=true), CreateAssetMenu(menuName = "Assets/Sound/Sound Falloff Profile")]
public class SoundFalloffProfile : ScriptableObject
{
    [Range(0f, 1f)]
    public float Directionality = 0.8f;
    public float MinDistance = 1f;
    public float MaxDistance = 500f;
    public bool IsLogarithmic = true;

    public const int FALLOFF_KEYFRAMES = 0x28;

    private AnimationCurve _curve;

    public void InitSource(AudioSource source)
    {
        if ((this._curve == null) || (this._curve.length == 0))
        {
            this._curve = new AnimationCurve();
            // Skipped when MinDistance is 0, so two keys are never placed at 0.
            if (this.MinDistance > 0f)
            {
                this._curve.AddKey(0f, 1f);
            }
            this._curve.AddKey(this.MinDistance, 1f);
            for (int i = 1; i < FALLOFF_KEYFRAMES; i++)
            {
                float t = 0.025f * i;
                float distance = Mathf.Lerp(this.MinDistance, this.MaxDistance, t);
                // Volume is the square of −log10 of a value running from 0.1 to 1. At i = 1, t is
                // 0.025 and the value is 0.1225, giving about 0.83. At i = 39 it is about 0.0001,
                // and it tends to 1 as t approaches 0, which keeps the curve continuous with the
                // key at MinDistance.
                float volume = Mathf.Pow(-Mathf.Log(Mathf.Lerp(0.1f, 1f, t), 10f), 2f);
                this._curve.AddKey(distance, volume);
            }
            this._curve.AddKey(this.MaxDistance + 0.01f, 0f);
            if (this.MinDistance > 0f)
            {
                Keyframe[] keys = this._curve.keys;
                // An infinite out-tangent holds the first key's value of 1 flat up to MinDistance
                // instead of easing.
                keys[0].outTangent = float.PositiveInfinity;
                this._curve.keys = keys;
            }
        }
        // A Directionality of 0.8 gives a spread of 36 degrees, and 0 gives 180.
        source.spread = Mathf.Lerp(0f, 180f, 1f - this.Directionality);
        source.rolloffMode = AudioRolloffMode.Custom;
        source.maxDistance = this.MaxDistance;
        source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, this._curve);
    }
}
