/*
 * Plays pooled one-shot sounds. Each play takes an AudioSourceSession from an inactive queue,
 * lists it as active, lets the ImpulseSoundConfig set up its AudioSource, and starts it at once or
 * at a time on the DSP clock. A per-config refire gate makes plays closer together than
 * MinRefireTime return null. Every frame Update scans the active list; each finished session is
 * detached from its kill group, reset and queued for reuse, and a kill group is released once its
 * last session goes. Awake must run before any play, since it fills the pool and builds the
 * mixer-group lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

/// <summary>
/// The Audio Manager class is a singleton that is the central controller of all audio in Hurtworld!
/// </summary>
[SDKScript(Full = true)]
public class AudioManager : Singleton<AudioManager>
{
    public AudioMixerGroup DefaultMixerGroup;
    public AudioMixerGroupReference[] MixerGroupLookupData;


    #region Local Variables

    private readonly Dictionary<object, KillGroup> _killGroups = new Dictionary<object, KillGroup>();
    private readonly List<AudioSourceSession> _activeSourceSessions = new List<AudioSourceSession>();
    private readonly Queue<AudioSourceSession> _inactiveSourceSessions = new Queue<AudioSourceSession>();
    /// <summary>
    /// This sets the size of the pool filled in Awake and also the step by which GetSourceSession
    /// grows it when the queue runs dry; with 0, the first play would Dequeue from an empty queue
    /// and throw.
    /// </summary>
    public int InitialSessionPool = 100;
    #endregion

    public override void Awake()
    {
        base.Awake();
        ExpandSessionPool(InitialSessionPool);
        // The lookup is rebuilt from the inspector array. Entries with no mixer group are skipped,
        // and two entries of the same Type make Dictionary.Add throw.
        _mixerGroupLookup.Clear();
        for (int i = 0; i < MixerGroupLookupData.Length; i++)
        {
            if (MixerGroupLookupData[i].MixerGroup != null)
            {
                _mixerGroupLookup.Add(MixerGroupLookupData[i].Type, MixerGroupLookupData[i].MixerGroup);
            }
        }
    }

    /// <summary>
    /// Schedules like PlayScheduled, then ties the session to the kill group for groupKey, so each
    /// new sound in a group stops the group's earlier ones at the new start time. It returns null
    /// on a null config or when the refire gate rejects the play; groupKey must not be null, since
    /// Dictionary lookups throw on a null key.
    /// </summary>
    public AudioSourceSession PlayScheduledWithSoundGroup(ImpulseSoundConfig config, Vector3 position, float timeDelta, object groupKey, bool force2d = false, float duration = -1)
    {
        if (config == null)
        {
            return null;
        }

        AudioSourceSession session = PlayScheduled(config, position, timeDelta, duration);
        if (session == null)
        {
            return null;
        }
        session.Source.spatialBlend = force2d ? 0 : 1;

        //try to find existing group, or make a new one
        KillGroup killGroup;
        if (!_killGroups.TryGetValue(groupKey, out killGroup))
        {
            killGroup = Singleton<ClassInstancePool>.Instance.GetNewInstance<KillGroup>();
            killGroup.Key = groupKey;
            _killGroups[groupKey] = killGroup;
        }

        session.KillGroup = killGroup;
        //kill all existing sessions after the given time
        var time = GetDSPTime(timeDelta);
        // This runs before the Add below, so the new session is not yet in ActiveSessions. With
        // timeDelta 1, an older shot still playing is cut when the new one begins one second from
        // now.
        killGroup.KillAllAtTime(time);
        killGroup.ActiveSessions.Add(session);

        return session;
    }

    /// <summary>
    /// Starts the sound at AudioSettings.dspTime + timeDelta. For the refire gate, with
    /// MinRefireTime 0.1 and a last fire at 10.00, a call at 10.05 sees a gap of 0.05 and returns
    /// null without touching LastFireTime. config must not be null here.
    /// </summary>
    public AudioSourceSession PlayScheduled(ImpulseSoundConfig config, Vector3 position, float timeDelta, float duration = -1)
    {
        var time = Time.time;
        if (config.MinRefireTime > time - config.LastFireTime)
        {
            return null;
        }

        config.LastFireTime = time;

        AudioSourceSession session = InitSource(config, position, duration);
        var startTime = GetDSPTime(timeDelta);
        session.Source.PlayScheduled(startTime);
        session.ScheduledTime = (float)startTime;

        return session;
    }

    /// <summary>
    /// Here timeDelta names when the clip should end, so the clip length is subtracted first: with
    /// timeDelta 2 and a 0.5 s clip, playback starts 1.5 s from now. This needs SetupSource to have
    /// assigned a clip.
    /// </summary>
    public AudioSourceSession PlayScheduledByEndTime(ImpulseSoundConfig config, Vector3 position, float timeDelta, float duration = -1)
    {
        var time = Time.time;
        if (config.MinRefireTime > time - config.LastFireTime)
        {
            return null;
        }

        config.LastFireTime = time;

        AudioSourceSession session = InitSource(config, position, duration);
        timeDelta -= session.Source.clip.length;
        var startTime = GetDSPTime(timeDelta);
        session.Source.PlayScheduled(startTime);
        session.ScheduledTime = (float)startTime;
        return session;
    }

    private double GetDSPTime(float delta)
    {
        return AudioSettings.dspTime + delta;
    }

    /// <summary>
    /// Plays at once, optionally following trackTransform through the session's TrackTransform. A
    /// null config logs an error and returns null; a refire rejection returns null silently.
    /// </summary>
    public AudioSourceSession Play(ImpulseSoundConfig config, Vector3 position, bool force2d = false, Transform trackTransform = null, float duration = -1)
    {
        if (config == null)
        {
            Debug.LogError("Attempting to play null config in AudioManager!", trackTransform);
            return null;
        }

        var time = Time.time;
        if (config.MinRefireTime > time - config.LastFireTime)
        {
            return null;
        }

        config.LastFireTime = time;

        AudioSourceSession session = InitSource(config, position, duration);
        if (trackTransform != null)
        {
            session.Tracker.StartTracking(trackTransform);
        }

        session.ScheduledTime = GetDSPTime(0);
        session.Source.spatialBlend = force2d ? 0 : 1;
        session.Source.Play();

        return session;
    }

    /// <summary>
    /// This is the setup shared by all play paths. It passes the squared distance from the cached
    /// camera position so the config can pick a clip by range. The mixer group is assigned after
    /// SetupSource, so DefaultMixerGroup replaces anything the config set.
    /// </summary>
    private AudioSourceSession InitSource(ImpulseSoundConfig config, Vector3 position, float duration)
    {
        AudioSourceSession session = GetSourceSession();
        float sqrCameraDistance = (Singleton<CameraManager>.Instance.PositionCache - position).sqrMagnitude;
        config.SetupSource(session.Source, sqrCameraDistance);

        session.SoundConfig = config;
        session.Source.outputAudioMixerGroup = DefaultMixerGroup;
        session.Transform.position = position;
        // A positive duration turns on looping and is stored as DSPDuration. With the default -1
        // the clip plays once and DSPDuration is left unchanged.
        session.Source.loop = duration > 0;

        if (duration > 0)
        {
            session.DSPDuration = duration;
        }

        return session;
    }

    private void Update()
    {
        ExpireSessions();
    }

    /// <summary>
    /// After RemoveAt the next session slides into index i, so i-- makes the loop test it. With [A,
    /// B, C] and A finished, A goes, i drops to -1, and the loop then checks B at index 0.
    /// </summary>
    private void ExpireSessions()
    {
        var time = GetDSPTime(0);
        for (int i = 0; i < _activeSourceSessions.Count; i++)
        {
            AudioSourceSession session = _activeSourceSessions[i];
            if (session == null || session.IsFinished(time))
            {
                if (session != null)
                {
                    if (session.KillGroup != null)
                    {
                        session.KillGroup.ActiveSessions.Remove(session);
                        if (session.KillGroup.ActiveSessions.Count == 0)
                        {
                            ExpireKillGroup(session.KillGroup);
                        }
                    }

                    session.Reset();
                }
                _inactiveSourceSessions.Enqueue(session);
                _activeSourceSessions.RemoveAt(i);
                i--;
            }
        }
    }

    private void ExpireKillGroup(KillGroup killGroup)
    {
        // The group goes back to ClassInstancePool only if its key was still registered, so this
        // path cannot release it twice.
        if (killGroup.Key != null && _killGroups.Remove(killGroup.Key))
        {
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(killGroup);
        }
    }

    public void ExpandSessionPool(int count)
    {
        for (int i = 0; i < count; i++)
        {
            _inactiveSourceSessions.Enqueue(CreateAudioSourceSession());
        }
    }

    private AudioSourceSession GetSourceSession()
    {
        // An empty queue grows by InitialSessionPool before dequeuing; the session is then listed
        // as active so that ExpireSessions reclaims it.
        if (_inactiveSourceSessions.Count == 0)
        {
            ExpandSessionPool(InitialSessionPool);
        }
        AudioSourceSession session = _inactiveSourceSessions.Dequeue();
        _activeSourceSessions.Add(session);
        return session;
    }

    private AudioSourceSession CreateAudioSourceSession()
    {
        AudioSourceSession session = Singleton<ClassInstancePool>.Instance.GetNewInstance<AudioSourceSession>();

        // Each session owns one GameObject under this manager, holding the AudioSource and the
        // TrackTransform that Play uses.
        GameObject go = new GameObject("AudioSourceSession");
        session.Source = go.AddComponent<AudioSource>();
        session.Tracker = go.AddComponent<TrackTransform>();
        session.Source.spatialBlend = 1f;

        session.Transform = go.transform;
        session.Transform.parent = transform;

        return session;
    }
    #region Mixer Groups

    private readonly Dictionary<EAudioMixerGroup, AudioMixerGroup> _mixerGroupLookup = new Dictionary<EAudioMixerGroup, AudioMixerGroup>();

    /// <summary>
    /// Returns the group registered in Awake, or logs a warning and returns null.
    /// </summary>
    public AudioMixerGroup GetMixerGroupForType(EAudioMixerGroup type)
    {
        AudioMixerGroup mixerGroup;
        if (_mixerGroupLookup.TryGetValue(type, out mixerGroup))
        {
            return mixerGroup;
        }
        Debug.LogWarning(string.Format("couldn't resolve mixer group for type:{0}\n"
                                       + "Please update AudioManager with a AudioMixerGroup reference", type), this);
        return null;
    }

    #endregion


    #region Debugs

    public void DebugDump()
    {
        Debug.Log("## Audio Engine Debug Dump ##");
        Debug.Log("Source Sessions (" + _activeSourceSessions.Count + ")");
        var pos = Camera.main.gameObject.transform.position;
        // Sessions with a null SoundConfig form a group that is skipped below.
        var grouped = _activeSourceSessions.GroupBy(x => x.SoundConfig);
        foreach (var group in grouped)
        {
            if (group.Key == null)
            {
                continue;
            }
            Debug.Log(group.Key.name + " (" + group.Count() + ") Priority: " + group.Key.Priority);
            int i = 0;
            foreach (AudioSourceSession session in group)
            {
                Debug.Log(i + ": Dist " + Vector3.Distance(session.Transform.position, pos) + " time " + session.Source.time);
                i++;
            }
        }
    }

    #endregion
}
