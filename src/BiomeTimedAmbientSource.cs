/*
 * Keeps separate pooled day and night AudioSources, each looping a randomly chosen config and
 * fading by time of day. The day source plays inside the day window and the night source inside
 * either night window; near the edges both play, crossfaded through GetDayMultiplier. Leaving a
 * window returns that source and drops its config, so a new one is drawn next time. A zero weight
 * returns both sources but keeps the chosen configs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using Object = UnityEngine.Object;

[System.Serializable]
[Name("Ambient/Time Based Ambient")]
[SDKScript]
[UniqueBiomeComponent]
public class BiomeTimedAmbientSource : IAmbientSource, IHurtBiomeComponent
{
    public EAmbientBlendType BlendType;
    public float BlendAmount = 0.05f;
    public List<ImpulseSoundConfig> NightConfigs = new List<ImpulseSoundConfig>();
    public List<ImpulseSoundConfig> DayConfigs = new List<ImpulseSoundConfig>();

    private ImpulseSoundConfig _currentDayClip;
    private ImpulseSoundConfig _currentNightClip;

    private AudioSource _daySource;
    private AudioSource _nightSource;
    private float _targetVolume;
    private float _currentVolume;
    private float _weight;

    public float GetWeight()
    {
        // Unlike the constant source, no curve is applied to the weight.
        return _weight;
    }

    public void SetWeight(float weight)
    {
        _weight = weight;
    }

    public void SetVolume(float volume)
    {
        _targetVolume = volume * (BinaryEffectManagerPlayerOwner.IsInside() ? 0.3f : 0.6f);
    }

    public EAmbientBlendType GetBlendType()
    {
        return BlendType;
    }

    public void Think(float deltaTime)
    {
        if (Mathf.Approximately(_weight, 0f))
        {
            CleanUp();
            return;
        }

        // The value is divided by 24 and then treated as a 0–1 fraction of the day.
        float time = Singleton<TimeManager>.Instance.GetBiasedTime() / 24f;
        _currentVolume = Mathf.MoveTowards(_currentVolume, _targetVolume, deltaTime);

        // With BlendAmount 0.05 the day window is 0.2 to 0.75 and the night windows are 0 to 0.3
        // and 0.7 to 1, so both sources run between 0.2 and 0.3 and between 0.7 and 0.75.
        if (Mathfx.Between(time, 0.25f - BlendAmount, 0.7f + BlendAmount) && DayConfigs.Count > 0)
        {
            if (_daySource == null)
            {
                _daySource = Singleton<GameObjectPool>.Instance.GetPooledObject(Singleton<AudioClipManager>.Instance.PooledAudioSourcePrefab).GetComponent<AudioSource>();
                InitialiseAudioSource(_daySource);
            }

            if (_currentDayClip == null)
            {
                _currentDayClip = DayConfigs.Random();
            }
            
            if (!_daySource.isPlaying && _currentDayClip != null)
            {
                _daySource.clip = _currentDayClip.GetClip(0f);
                _daySource.Play();
            }

            float dayMultiplier = GetDayMultiplier(time);
            // The multiplier is subtracted from the eased volume, so the day source is at full
            // volume at midday and pushed down toward the night edges.
            _daySource.volume = (_currentVolume - dayMultiplier) * _currentDayClip.VolumeMultiplier;
            _daySource.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else if (_daySource != null)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(_daySource.gameObject);
            _currentDayClip = null;
            _daySource = null;
        }

        if ((Mathfx.Between(time, 0f, 0.25f + BlendAmount) || Mathfx.Between(time, 0.75f - BlendAmount, 1f)) && NightConfigs.Count > 0)
        {
            if (_nightSource == null)
            {
                _nightSource = Singleton<GameObjectPool>.Instance.GetPooledObject(Singleton<AudioClipManager>.Instance.PooledAudioSourcePrefab).GetComponent<AudioSource>();
                InitialiseAudioSource(_nightSource);
            }

            if (_currentNightClip == null)
            {
                _currentNightClip = NightConfigs.Random();
            }
            if (!_nightSource.isPlaying && _currentNightClip != null)
            {
                _nightSource.clip = _currentNightClip.GetClip(0f);
                _nightSource.Play();
            }

            float nightMultiplier = 1f - GetDayMultiplier(time);
            _nightSource.volume = (_currentVolume - nightMultiplier) * _currentNightClip.VolumeMultiplier;
            _nightSource.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else if (_nightSource != null)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(_nightSource.gameObject);
            _nightSource = null;
            _currentNightClip = null;
        }
    }

    /// <summary>
    /// The result is 0 from 0.25 + BlendAmount to 0.75 - BlendAmount and reaches 1 at 0.25 and
    /// 0.75, staying 1 beyond them. With BlendAmount 0.05: time 0.5 gives 0.25 - 0.25 + 0.05 - 0.25
    /// = -0.2, clamped to 0; time 0.27 gives 0.23 - 0.2 = 0.03, divided by 0.05 = 0.6; time 0.22
    /// gives 1.6, clamped to 1.
    /// </summary>
    public float GetDayMultiplier(float time)
    {
        float multiplier = Math.Abs(time - 0.5f);
        multiplier = Mathf.Clamp01((multiplier - 0.25f) + BlendAmount);
        return Mathf.Clamp01(multiplier / BlendAmount);
    }

    private void InitialiseAudioSource(AudioSource source)
    {
        source.gameObject.SetActive(true);
        source.transform.SetParent(Singleton<Non3DSoundManager>.Instance.transform);
        source.transform.localPosition = Vector3.zero;
        source.dopplerLevel = 0.0f;
        source.spatialBlend = 1f;
        source.outputAudioMixerGroup = Singleton<Non3DSoundManager>.Instance.DefaultMixerGroup;
        source.loop = false;
    }

    /// <summary>
    /// The chosen configs are kept, so the same ones resume when the weight rises again.
    /// </summary>
    public void CleanUp()
    {
        if (_daySource != null)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(_daySource.gameObject);
            _daySource = null;
        }

        if (_nightSource != null)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(_nightSource.gameObject);
            _nightSource = null;
        }
    }

    public string Label { get; set; }
}
