/*
 * Loops one randomly chosen config on a pooled, non-looping AudioSource parented to
 * Non3DSoundManager, starting a fresh clip from that config whenever the last one ends. Volume
 * eases toward the target set by SetVolume, and a weight of zero returns the AudioSource to the
 * pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using Object = UnityEngine.Object;

[System.Serializable]
[UniqueBiomeComponent]
[SDKScript]
[Name("Ambient/Constant Ambient")]
public class BiomeConstantAmbientSource : IAmbientSource, IHurtBiomeComponent
{
    public EAmbientBlendType BlendType;
    public List<ImpulseSoundConfig> Configs = new List<ImpulseSoundConfig>();
    public AnimationCurve WeightCurve = AnimationCurve.Linear(0, 0, 1, 1);
    private ImpulseSoundConfig _currentClip;
    private AudioSource _source;
    private float _targetVolume;
    private float _currentVolume;
    private float _weight;

    public float GetWeight()
    {
        // The raw weight is mapped through WeightCurve, which by default is a straight line from
        // (0,0) to (1,1).
        return WeightCurve.Evaluate(_weight);
    }

    public void SetWeight(float weight)
    {
        _weight = weight;
    }

    public void SetVolume(float volume)
    {
        // Indoors the target is 30% of volume and outdoors 60%; volume 0.5 gives 0.15 inside.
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

        // MoveTowards with deltaTime moves at most one volume unit per second, so rising from 0 to
        // 0.6 takes 0.6 s.
        _currentVolume = Mathf.MoveTowards(_currentVolume, _targetVolume, deltaTime);

        if (_source == null)
        {
            _source = Singleton<GameObjectPool>.Instance.GetPooledObject(Singleton<AudioClipManager>.Instance.PooledAudioSourcePrefab).GetComponent<AudioSource>();
            InitialiseAudioSource(_source);
        }

        if (_currentClip == null)
        {
            // The tick that first picks a config does not play it; playback begins on the next
            // tick.
            _currentClip = Configs.Random();
            return;
        }
        if (!_source.isPlaying)
        {
            _source.clip = _currentClip.GetClip(0f);
            _source.Play();
        }

        _source.volume = _currentVolume * _currentClip.VolumeMultiplier;
        _source.transform.rotation = Quaternion.Euler(Vector3.zero);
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

    public void CleanUp()
    {
        if (_source != null)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(_source.gameObject);
            _source = null;
        }
    }

    public string Label { get; set; }
}
