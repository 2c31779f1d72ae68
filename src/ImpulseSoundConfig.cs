/*
 * Configures pooled AudioSources for one-shot sounds. SetupSource resets playback fields, applies
 * volume, priority and falloff, then takes the clip from GetClip, which is null in this base
 * class.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
[HurtDBPublish]
public class ImpulseSoundConfig : HurtDataBaseScriptableObject
{
    public float MinRefireTime;
    public float MinLengthBeforeKill;
    public EAudioMixerGroup MixerGroup;
    /// <summary>
    /// Refire state written by AudioManager at runtime; it is not saved with the asset.
    /// </summary>
    [NonSerialized] public float LastFireTime;
    public SoundFalloffProfile FalloffProfile;
    [Range(0, 2)]
    public float VolumeMultiplier = 1;
    [Range(0, 255)]
    public int Priority = 128;

    public virtual AudioClip GetClip(float distanceFromCameraSquared)
    {
        return null;
    }

    public virtual void SetupSource(AudioSource source, float sqrDistance)
    {
        source.playOnAwake = false;
        source.loop = false;
        source.dopplerLevel = 0;
        source.volume = VolumeMultiplier;
        source.priority = Priority;
        // A missing profile is replaced by the shared default and stored on the asset, so later
        // calls skip the lookup. The fixed spread and distances apply only when no default exists
        // either.
        FalloffProfile = FalloffProfile ?? Singleton<RuntimeAssetManager>.Instance.RefList.DefaultSoundFalloffCurve;

        if (FalloffProfile != null)
        {
            FalloffProfile.InitSource(source);
        }
        else
        {
            source.spread = 30;
            source.maxDistance = 500;
            source.minDistance = 1;
        }

        source.clip = GetClip(sqrDistance);
    }
}
