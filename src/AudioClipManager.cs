using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;

public class AudioClipManager : Singleton<AudioClipManager>
{
    public GameObject PooledAudioSourcePrefab;

    //Used for footsteps and hits, etc.
    public Dictionary<ESoundGroupType, SoundGroupConfig>    SoundGroupMap;
    public SoundGroupConfig[]                               SoundGroups;

    public AudioMixerGroup    DefaultMixerGroup;

    /// <summary>
    /// Indexed by (int)EMaterialType; materials not set below stay null and fall back to grass at
    /// lookup.
    /// </summary>
    public AudioClip[][] FootstepSounds;

    public AudioClip[] GrassFootsteps;
    public AudioClip[] RockFootsteps;
    public AudioClip[] SnowFootsteps;
    public AudioClip[] WoodFootsteps;

    public MaterialSoundConfig[] MaterialSounds;

    [FormerlySerializedAs("WoodMeleHit")]
    public AudioClip[] WoodMeleeHit;
    [FormerlySerializedAs("RockMeleHit")]
    public AudioClip[] RockMeleeHit;
    public AudioClip[] AutoBulletHitClips;

    public AudioClip[] BuildPlacementClips;
    public AudioClip[] UIClickClips;

    AudioClip[][] _materialSoundConfig;

    AudioClip[][] _materialSoundConfigMined;

    AudioClip[][] _materialSoundConfigDestroy;

    override public void Awake()
    {
        base.Awake();

        //Initialize footsteps
        //Terrain Footsteps
        FootstepSounds = new AudioClip[Enum.GetValues(typeof(EMaterialType)).Length][];
        FootstepSounds[(int) EMaterialType.Grass]      = GrassFootsteps;
        FootstepSounds[(int) EMaterialType.Wood]       = WoodFootsteps;
        FootstepSounds[(int) EMaterialType.Snow]       = SnowFootsteps;
        FootstepSounds[(int) EMaterialType.Sand]       = RockFootsteps;
        FootstepSounds[(int) EMaterialType.Stone]      = RockFootsteps;

        // Three parallel tables indexed by (int)EMaterialType: impact, mined impact and
        // destruction clips.
        _materialSoundConfig         = new AudioClip[Enum.GetValues(typeof(EMaterialType)).Length][];
        _materialSoundConfigMined    = new AudioClip[Enum.GetValues(typeof(EMaterialType)).Length][];
        _materialSoundConfigDestroy  = new AudioClip[Enum.GetValues(typeof(EMaterialType)).Length][];

        foreach (MaterialSoundConfig config in MaterialSounds)
        {
            _materialSoundConfig[(int) config.Material] = config.ImpactSounds;
            // Materials with no mined clips use their normal impact clips.
            _materialSoundConfigMined[(int)config.Material] = config.ImpactSoundMined ?? config.ImpactSounds;
            _materialSoundConfigDestroy[(int)config.Material] = config.DestroySounds;
        }

        // Copies run in a second pass so the source material is already filled wherever it appears
        // in MaterialSounds; a source that is itself a copy is only resolved if listed earlier.
        foreach (MaterialSoundConfig config in MaterialSounds)
        {
            if (config.Copy)
            {
                _materialSoundConfig[(int)config.Material] = _materialSoundConfig[(int)config.CopyFromMaterial];
                _materialSoundConfigMined[(int)config.Material] = _materialSoundConfigMined[(int)config.CopyFromMaterial];
                _materialSoundConfigDestroy[(int)config.Material] = _materialSoundConfigDestroy[(int)config.CopyFromMaterial];
            }
        }

        SoundGroupMap = new Dictionary<ESoundGroupType, SoundGroupConfig>(new ESoundGroupTypeComparer());
        foreach (SoundGroupConfig config in SoundGroups)
        {
            SoundGroupMap[config.SoundType] = config;
        }
    }



    /// <summary>
    /// Returns a random clip from a clip config
    /// </summary>
    /// <returns>Random clip</returns>
    public AudioClip GetRandomClipFromGroup(ESoundGroupType group)
    {
        SoundGroupConfig config;
        if (!SoundGroupMap.TryGetValue(group, out config))
        {
            Debug.LogWarning("Could not find sound group " + group.ToString());
            return null;
        }

        // Range with an int upper bound is exclusive, so any index is valid; an empty Sounds array
        // throws.
        return config.Sounds[UnityEngine.Random.Range(0, config.Sounds.Length)];
    }




    /// <summary>
    /// Gets a random footstep sound for the material type
    /// </summary>
    /// <param name="type">Material type to retrieve sound for</param>
    public AudioClip GetRandomFootstepSound(EMaterialType type)
    {
        AudioClip[] footstepClips = FootstepSounds[(int)type];
        // Null or empty clip lists fall back to grass footsteps.
        if (footstepClips == null || footstepClips.Length == 0)
        {
            footstepClips = FootstepSounds[(int)EMaterialType.Grass];
        }

        return footstepClips[UnityEngine.Random.Range(0, footstepClips.Length)];
    }


    public AudioClip GetMeleImpactSound(EMaterialType type, bool goodHit = false)
    {
        // A null entry falls back to the grass impact clips; an empty one falls back to the normal
        // impact clips for the same material.
        AudioClip[] meleeClips = (goodHit ? _materialSoundConfigMined : _materialSoundConfig)[(int)type] ?? _materialSoundConfig[(int)EMaterialType.Grass];
        if (meleeClips.Length == 0)
        {
            meleeClips = _materialSoundConfig[(int)type];
        }
        return meleeClips[UnityEngine.Random.Range(0, meleeClips.Length )];
    }


    public AudioClip GetDestroySound(EMaterialType type)
    {
        // A null entry falls back to grass destruction clips; an empty one uses the material's
        // impact clips instead.
        AudioClip[] destroyClips = _materialSoundConfigDestroy[(int)type] ?? _materialSoundConfigDestroy[(int)EMaterialType.Grass];
        if (destroyClips.Length == 0)
        {
            destroyClips = _materialSoundConfig[(int)type];
        }
        return destroyClips[UnityEngine.Random.Range(0, destroyClips.Length )];
    }


    /// <summary>
    /// Pulls an audio source from the pool, plays a clip from a given SoundGroup type
    /// </summary>
    /// <param name="type">The sound group type to play from</param>
    /// <param name="position">The world space point to play the sound from</param>
    public void PlayClipFromPool(ESoundGroupType type, Vector3 position, float volumeScale = 1.0f, AudioMixerGroup group = null)
    {
        AudioClip clip = GetRandomClipFromGroup(type);

        if (clip == null)
        {
            return;
        }

        PlayClipFromPool(clip, position, volumeScale, group);
    }



    /// <summary>
    /// Pulls an audio source from the pool, plays a clip from a given clip
    /// </summary>
    /// <param name="clip">The clip to play</param>
    /// <param name="position">The world space point to play the sound from</param>
    public void PlayClipFromPool(AudioClip clip, Vector3 position, float volumeScale = 1.0f, AudioMixerGroup group = null)
    {
        if (clip == null)
        {
            return;
        }

        // Servers never play audio, so no pooled object is taken there.
        if (uLink.Network.isServer)
        {
            return;
        }

        //Pull and enable the object from the pool
        GameObject objPooled = Singleton<GameObjectPool>.Instance.GetPooledObject(PooledAudioSourcePrefab);
        objPooled.transform.position = position;
        objPooled.SetActive(true);

        //Play the audio clip
        AudioSource playSource = objPooled.GetComponent<AudioSource>();
        // Every setting is rewritten because the pooled source may keep values from its previous
        // use.
        playSource.dopplerLevel = 0.2f;
        playSource.spatialBlend = 1.0f;
        playSource.priority = 128;
        playSource.outputAudioMixerGroup = group ?? DefaultMixerGroup;
        playSource.volume = 1.0f;

        playSource.PlayOneShot(clip, volumeScale);

        //Queue the object to be disabled/repooled after playing the clip
        PooledAudioSource pa = objPooled.GetComponent<PooledAudioSource>();
        pa.DestroyAfterTime = true;
        // The source is returned 0.3 s after the clip's length from now, leaving a short tail.
        pa.TimeToDestroy = Time.time + clip.length + 0.3f;
    }


    /// <summary>
    /// Pulls an audio source from the pool, plays a clip from a given clip with a raised priority
    /// </summary>
    /// <param name="clip">The clip to play</param>
    /// <param name="position">The world space point to play the sound from</param>
    public void PlayClipFromPoolPriority(AudioClip clip, Vector3 position, float volumeScale = 1.0f, AudioMixerGroup group = null)
    {
        if (clip == null)
        {
            return;
        }

        if (uLink.Network.isServer)
        {
            return;
        }

        //Pull and enable the object from the pool
        GameObject objPooled = Singleton<GameObjectPool>.Instance.GetPooledObject(PooledAudioSourcePrefab);
        objPooled.transform.position = position;
        objPooled.SetActive(true);

        //Play the audio clip
        AudioSource playSource = objPooled.GetComponent<AudioSource>();
        // Lower priority numbers are kept first by Unity when voices run out; 50 beats the 128
        // used by PlayClipFromPool. Volume is not reset here.
        playSource.priority = 50;
        playSource.dopplerLevel = 0.2f;
        playSource.spatialBlend = 1.0f;
        playSource.outputAudioMixerGroup = group ?? DefaultMixerGroup;

        playSource.PlayOneShot(clip, volumeScale );

        //Queue the object to be disabled/repooled after playing the clip
        PooledAudioSource pa = objPooled.GetComponent<PooledAudioSource>();
        pa.DestroyAfterTime = true;
        pa.TimeToDestroy = Time.time + clip.length + 0.3f;
    }
}
