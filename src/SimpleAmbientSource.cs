/*
 * Plays a list of clips for Non3DSoundManager, which calls SetVolume and then Think each frame.
 * While the weight is above zero, Think borrows a 2D pooled AudioSource and plays a clip. When the
 * clip ends it waits a random pause from the pause range, then picks the next clip at random or in
 * list order. A weight of zero returns the source to the pool. The setters return the instance so
 * they can be chained, as MusicManager does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class SimpleAmbientSource : IAmbientSource
{
    private AudioMixerGroup _group;
    private AudioSource _source;
    private List<ImpulseSoundConfig> _clips;
    private ImpulseSoundConfig _currentClip;
    private float _weight;
    private EAmbientBlendType _type;
    private Vector2 _pauseTimeRange;
    private float _currentPauseTime;
    /// <summary>
    /// The Time.time at which playback was last seen to have stopped.
    /// </summary>
    private float _lastEnded;
    /// <summary>
    /// Starts as Playing (0). The first Think with a silent source therefore enters the pause
    /// branch, and the first clip begins after a random pause.
    /// </summary>
    private State _state;
    /// <summary>
    /// Incremented before use, so in list order the first clip played is index 1. With three clips
    /// the order is 1, 2, 0, 1 and so on.
    /// </summary>
    private int _clipIndex;
    private bool _shuffle = true;

    // Constructors
    public SimpleAmbientSource(string label, EAmbientBlendType type, float weight, AudioMixerGroup group = null)
    {
        this.Label = label;
        // List of all the clips associated with this source, we will pool from this list
        this._clips = new List<ImpulseSoundConfig>();
        // Amount of volume to claim from the total sum.
        this._weight = weight;
        // How the volume weight is factored into the resulting volume of the AudioSource
        // in respect to the other sources registered on the Non3DSoundManager
        this._type = type;
        // Setup the rest of our variables
        this._group = group ?? Singleton<Non3DSoundManager>.Instance.DefaultMixerGroup;

        this._clipIndex = 0;
    }

    private void SetupAudio()
    {
        // Don't setup audio more than once; the AudioSource is kept until ReleaseAudio()
        // returns it to the GameObjectPool
        if (this._source != null)
        {
            return;
        }

        // Internal GameObjectPool
        var audioSourceGObject = Singleton<GameObjectPool>.Instance.GetPooledObject(
            Singleton<AudioClipManager>.Instance.PooledAudioSourcePrefab);

        var audioSocrouce = audioSourceGObject.GetComponent<AudioSource>();
        this._source = audioSocrouce;

        // Parents the source under the manager, makes it 2D through a spatialBlend of 0 and turns
        // off Doppler. DestroyAfterTime is cleared so PooledAudioSource does not hand the object
        // back while this source holds it.
        this._source.transform.SetParent(Singleton<Non3DSoundManager>.Instance.transform);
        this._source.priority = 100;
        this._source.gameObject.SetActive(true);
        this._source.outputAudioMixerGroup = this._group;
        this._source.enabled = true;
        this._source.dopplerLevel = 0f;
        this._source.spatialBlend = 0f;
        this._source.GetComponent<PooledAudioSource>().DestroyAfterTime = false;
    }

    private void ReleaseAudio()
    {
        if (this._source == null) return;

        // Loop is cleared so the next user of the pooled source does not inherit it; the pool
        // deactivates the object, which stops its clip.
        this._source.loop = false;
        Singleton<GameObjectPool>.Instance.ReturnObject(this._source.gameObject);
        this._source = null;
    }

    // Utility methods
    public SimpleAmbientSource SetPauseTimeRange(Vector2 time)
    {
        this._pauseTimeRange = time;
        return this;
    }

    public SimpleAmbientSource SetShuffle(bool shuffle)
    {
        this._shuffle = shuffle;
        return this;
    }

    public SimpleAmbientSource ShuffleClips()
    {
        // Replaces the list with a reordered copy. Clips added later are appended after the
        // reordered ones.
        this._clips = this._clips.Randomize<ImpulseSoundConfig>(1324).ToList<ImpulseSoundConfig>();
        return this;
    }

    public SimpleAmbientSource AddClip(ImpulseSoundConfig clip)
    {
        this._clips.Add(clip);
        return this;
    }

    public SimpleAmbientSource AddClips(IEnumerable<ImpulseSoundConfig> clips)
    {
        this._clips.AddRange(clips);
        return this;
    }

    // Interface methods
    public float GetWeight()
    {
        return this._weight;
    }

    public void SetWeight(float weight)
    {
        this._weight = weight;
    }

    public void SetVolume(float volume)
    {
        if (this._currentClip == null)
        {
            return;
        }

        if (this._source == null)
        {
            if (volume > 0f)
            {
                Debug.LogWarning($"Attempting to play Ambient clip {this._currentClip} but source was null!");
            }
            return;
        }

        // A VolumeMultiplier of 0.5 at volume 1 gives 0.5 × 1 × 0.6 = 0.3.
        this._source.volume = this._currentClip.VolumeMultiplier * volume * 0.6f;
    }

    public EAmbientBlendType GetBlendType()
    {
        return this._type;
    }

    public void Think(float deltaTime)
    {
        if (this._clips.Count == 0)
        {
            return;
        }

        // Releasing here is why SetVolume can find a null source. After release, the next positive
        // weight fetches a new one.
        if (this._weight <= 0f)
        {
            this.ReleaseAudio();
            return;
        }
        this.SetupAudio();
        // Greedy and Overlay sources set their own volume from the raw weight. Normalize sources
        // rely on the manager's share.
        if ((this._type == EAmbientBlendType.Greedy) || (this._type == EAmbientBlendType.Overlay))
        {
            this.SetVolume(this.GetWeight());
        }
        if (this._source.isPlaying)
        {
            this._state = State.Playing;
            return;
        }
        // On the first frame after playback stops, the pause is drawn from the range, for example
        // 2 to 5 seconds.
        if (this._state == State.Playing)
        {
            this._state = State.Paused;
            this._lastEnded = Time.time;
            this._currentPauseTime = UnityEngine.Random.Range(this._pauseTimeRange.x, this._pauseTimeRange.y);
        }
        if ((this._lastEnded + this._currentPauseTime) <= Time.time)
        {
            // With a single clip the source loops, so it never stops again and no more pauses
            // happen until ReleaseAudio clears the loop.
            if (this._clips.Count == 1)
            {
                this._source.loop = true;
            }
            if (this._shuffle)
            {
                this._currentClip = this._clips.Random<ImpulseSoundConfig>();
            }
            else
            {
                this._clipIndex++;
                if (this._clipIndex > (this._clips.Count - 1))
                {
                    this._clipIndex = 0;
                }
                this._currentClip = this._clips[this._clipIndex];
            }
            // Passes a distance of 0 to the config.
            this._source.clip = this._currentClip.GetClip(0);
            this._source.Play();
        }
    }

    public void CleanUp()
    {
        ReleaseAudio();
    }

    //Properties
    public string Label { get; set; }

    // Other
    public override string ToString()
    {
        var label = this.Label;
        if (string.IsNullOrEmpty(label))
        {
            label = "Unnamed";
        }
        if (this._source == null)
        {
            return label;
        }
        if (this._source.isPlaying)
        {
            return $"{label} ({this._source.clip.name})";
        }
        // Negative while still waiting. A clip that ended at 10 with a 5 s pause gives −3 at time
        // 12.
        return $"{label} ({this._source.clip.name}) Paused for: {Time.time - (this._lastEnded + this._currentPauseTime)}";
    }

    // Fields
    private enum State : int
    {
        Playing = 0,
        Paused = 1
    }
}
