/*
 * Plays helicopter engine sound through three AudioSources made in Awake: a one-shot
 * startup/shutdown source and two loops. ThrottleAmount splits the loops' volume between idle and
 * bite. StartEngine and StopEngine swap the one-shot's clip and record times. Update turns those
 * times into crossfade weights between the one-shot and the loops, then eases each volume 30%
 * toward its target every frame. OnNetInstantiate stops every source and marks the engine not
 * running.
 */
using Rewired;
using System;
using UnityEngine;

public class HelicopterAudio : HurtMonoBehavior
{
    public SoundFalloffProfile FalloffProfile;
    public float StartupBlendTime = .5f;
    public float EndBlendTime = .5f;

    public AudioClip StartupClip;
    public AudioClip ShutdownClip;

    public AudioClip IdleLoopClip;
    public AudioClip BiteLoopClip;

    private bool _startedSound;
    private AudioSource _startupShutdownSource;
    private AudioSource _idleLoopSource;
    private AudioSource _biteLoopSource;

    /// <summary>
    /// Targets Update eases volumes toward; _startupSourceDesired keeps its last value on frames
    /// when no startup or shutdown blend runs.
    /// </summary>
    public float _startupSourceDesired;
    public float _idleSourceDesired;
    public float _biteSourceDesired;

    private bool _isRunning;
    /// <summary>
    /// -1 means no blend pending; Update tests for a value above 0.
    /// </summary>
    private float _startupEndTime = -1;
    private float _shutdownStartTime = -1;

    [Range(0f,1f)]public float ThrottleAmount;

    private void Awake()
    {
        _startupEndTime = -1;
        _isRunning = false;

        // Keeps a second set of sources from being added to the object.
        if (_startedSound)
        {
            return;
        }

        _startupShutdownSource = SetAudioSource(StartupClip);
        // Overrides the looping set by SetAudioSource, so startup and shutdown clips play once.
        _startupShutdownSource.maxDistance = 300;
        _startupShutdownSource.loop = false;

        _idleLoopSource = SetAudioSource(IdleLoopClip);
        _biteLoopSource= SetAudioSource(BiteLoopClip);

        _startedSound = true;
    }

    public void OnNetInstantiate()
    {
        _isRunning = false;

        _startupShutdownSource.Stop();
        _idleLoopSource.Stop();
        _biteLoopSource.Stop();
    }

    [ContextMenu("Start Engine")]
    public void StartEngine(bool doSpinup)
    {
        // With doSpinup the clip's end time drives the fade-in; without it the value is -1 and
        // idleBlend jumps to 1 straight from _isRunning.
        _startupEndTime = doSpinup ? Time.time + StartupClip.length : -1;
        _shutdownStartTime = -1;

        _startupShutdownSource.clip = StartupClip;
        _startupShutdownSource.time = 0;
        _startupShutdownSource.Play();
        
        _isRunning = true;
    }

    [ContextMenu("Stop Engine")]
    public void StopEngine()
    {
        _startupEndTime = -1;
        _shutdownStartTime = Time.time;

        _startupShutdownSource.clip = ShutdownClip;
        _startupShutdownSource.time = 0;
        _startupShutdownSource.Play();

        _isRunning = false;
    }

    public void Update()
    {
        float idleBlend = _isRunning ? 1 : 0;
        float time = Time.time;

        if (_startupEndTime > 0)
        {
            // The loops rise from 0 to 1 over the last StartupBlendTime seconds of the clip as the
            // one-shot falls; a 4 s clip started at 10 with blend 0.5 gives both 0.5 at 13.75.
            idleBlend = Mathf.Clamp01(Mathf.InverseLerp(_startupEndTime - StartupBlendTime, _startupEndTime, time));
            _startupSourceDesired = 1 - Mathf.Clamp01(Mathf.InverseLerp(_startupEndTime - StartupBlendTime, _startupEndTime, time));

            // Once the end time passes, later frames fall back to _isRunning.
            if (_startupEndTime < Time.time)
            {
                _startupEndTime = -1;
            }
        }

        if (_shutdownStartTime > 0)
        {
            // During shutdown the one-shot rises over the first EndBlendTime seconds while the
            // loops fall; 0.25 s into a 0.5 s blend both are 0.5.
            _startupSourceDesired = Mathf.Clamp01(Mathf.InverseLerp(_shutdownStartTime, _shutdownStartTime + EndBlendTime, time));
            idleBlend = 1 -_startupSourceDesired;

            if (_shutdownStartTime < Time.time - EndBlendTime)
            {
                _shutdownStartTime = -1;
            }
        }

        // Moving 30% of the gap per frame approaches the target gradually (0, 0.3, 0.51, 0.657
        // toward 1), so the fade rate depends on frame rate.
        _startupShutdownSource.volume = Mathf.Lerp(_startupShutdownSource.volume, _startupSourceDesired, .3f);
        if (_startupSourceDesired <= 0)
        {
            // Stop cuts the sound at once, even if the eased volume has not yet reached 0.
            _startupShutdownSource.Stop();
        }

        if (idleBlend <= 0)
        {
            _idleLoopSource.Stop();
            _biteLoopSource.Stop();
            
        }
        else if (!_idleLoopSource.isPlaying)
        {
            // Both loops restart together only when the idle loop has stopped.
            _idleLoopSource.Play();
            _biteLoopSource.Play();
        }
        _idleSourceDesired = idleBlend;

        // ThrottleAmount 0.7 with full blend targets idle at 0.7 and bite at 0.3.
        _idleLoopSource.volume = Mathf.Lerp(_idleLoopSource.volume, ThrottleAmount * idleBlend, .3f);
        _biteLoopSource.volume = Mathf.Lerp(_biteLoopSource.volume, (1- ThrottleAmount) * idleBlend, .3f);
    }


    private AudioSource SetAudioSource(AudioClip clip)
    {
        GameObject atLocation = gameObject;
        AudioSource source = atLocation.AddComponent<AudioSource>();

        source.outputAudioMixerGroup = Singleton<AudioManager>.Instance.GetMixerGroupForType(EAudioMixerGroup.Engine);

        source.clip = clip;
        source.volume = 0;
        source.loop = true;

        // A random start point keeps identical loops from starting in step.
        source.time = UnityEngine.Random.Range(0f, clip.length);
        source.spatialBlend = .8f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.dopplerLevel = 0;
       
        // Runs after the fixed settings above, so any of them it also sets take its values.
        FalloffProfile.InitSource(source);        

        
        return source;
    }

}
