/*
 * Tracks one playback on a reusable audio source: its DSP start and end, kill group and tracker.
 * Reset stops the source and reparents it under AudioManager for reuse. IsFinished decides when
 * the session can be reclaimed.
 */
using UnityEngine;

public class AudioSourceSession
{
    /// <summary>
    /// Every Reset increments this, so an index saved earlier no longer matches once the session is
    /// reused.
    /// </summary>
    public int              SessionIndex;

    public Transform        Transform;
    public AudioSource      Source;
    public KillGroup        KillGroup;

    public ImpulseSoundConfig   SoundConfig;

    public double           ScheduledTime;
    public double           ScheduledEnd;

    bool                    _cancelled;
    public TrackTransform   Tracker;

    public float            DSPDuration;

    public void Reset()
    {
        this.Source.Stop();
        this.DSPDuration = -1;
        this.ScheduledTime = 0.0;
        this.ScheduledEnd = 0.0;
        this.Source.clip = null;
        this.KillGroup = null;
        this.Transform.parent = Singleton<AudioManager>.Instance.transform;
        this.Transform.position = Vector3.zero;
        this.Tracker.StopTracking();

        this.SessionIndex += 1;
        this._cancelled = false;
    }

    /// <summary>
    /// Finished when cancelled, or when the source stopped playing after ScheduledTime plus 0.5. A
    /// positive DSPDuration also ends it by elapsed time: start 10 and duration 2 give true at
    /// 12.1, even while the source is still playing.
    /// </summary>
    public bool IsFinished(double currentTime)
    {
        if (this.DSPDuration > 0.0f)
        {
            return this._cancelled || (!this.Source.isPlaying && currentTime > this.ScheduledTime + 0.5)
                || (currentTime - this.ScheduledTime > this.DSPDuration);
        }
        else
        {
            return this._cancelled || (!this.Source.isPlaying && currentTime > this.ScheduledTime + 0.5);
        }
    }

    public void Cancel()
    {
        _cancelled = true;
    }
}
