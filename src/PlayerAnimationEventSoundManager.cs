/*
 * Receives animation events on a player model and passes footsteps and numbered sounds to the
 * PlayerAudioManager found above it. This happens only on clients. Each kind is throttled to once
 * every 0.1 s, with its own timestamp so that one kind never blocks the other.
 */
using System;
using UnityEngine;

public class PlayerAnimationEventSoundManager : HurtMonoBehavior
{
    [NonSerialized]
    public PlayerAudioManager AudioManager;

    private float _lastStepTime;
    private float _lastGunSound;

    public void Awake()
    {
        this.AudioManager = transform.GetComponentInAncestors<PlayerAudioManager>();
    }

    public void Footstep()
    {
        if (!uLink.Network.isServer && this.AudioManager != null)
        {
            if ((Time.time - this._lastStepTime) >= 0.1f)
            {
                this._lastStepTime = Time.time;
                this.AudioManager.FootStep();
            }
        }
    }

    public void PlaySound(int soundId)
    {
        if (!uLink.Network.isServer && (this.AudioManager != null))
        {
            if ((Time.time - this._lastGunSound) >= 0.1f)
            {
                this._lastGunSound = Time.time;
                this.AudioManager.PlaySound(soundId);
            }
        }
    }
}
