/*
 * Builds one music source from MusicConfigs and registers it with Non3DSoundManager. Its weight
 * fades toward 1 while the game state is ClientPlaying and toward 0 in any other state. The clip
 * list is shuffled once and then played in that fixed order. OnDestroy unregisters the source and
 * unhooks the state callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : Singleton<MusicManager>
{
    public List<ImpulseSoundConfig> MusicConfigs;
    public Vector2 PauseTime;
    public AudioMixerGroup MixerGroup;
    private SimpleAmbientSource _source;
    private float _currentWeight;
    private float _targetWeight;

    public override void Awake()
    {
        base.Awake();
        this._source = new SimpleAmbientSource("Music", EAmbientBlendType.Overlay, 0f, this.MixerGroup).SetPauseTimeRange(this.PauseTime);
        this._source.AddClips(this.MusicConfigs);
        // ShuffleClips reorders the list once. SetShuffle(false) then makes Think step through
        // that order instead of picking a random clip each time.
        this._source.ShuffleClips();
        this._source.SetShuffle(false);
        Singleton<Non3DSoundManager>.Instance.AddAmbientSource(this._source);
        // The handler is hooked only if GameManager exists during Awake. Otherwise the target
        // weight stays 0 and the music stays silent.
        if (Singleton<GameManager>.HasInstance())
        {
            GameManager instance = Singleton<GameManager>.Instance;
            instance.OnGameStateChange = (GameManager.GameStateChangeEvent) Delegate.Combine(instance.OnGameStateChange, new GameManager.GameStateChangeEvent(this.OnGameStateChange));
        }
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPlaying)
        {
            this._targetWeight = 1f;
        }
        else
        {
            this._targetWeight = 0f;
        }
    }

    public void Update()
    {
        // Moves the weight by at most one unit per second. A fade from 0 to 1 takes one second,
        // and halfway through 0.5 is passed to the source.
        this._currentWeight = Mathf.MoveTowards(this._currentWeight, this._targetWeight, Time.deltaTime);
        this._source.SetWeight(this._currentWeight);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (Singleton<Non3DSoundManager>.HasInstance())
        {
            Singleton<Non3DSoundManager>.Instance.RemoveAmbientSource(this._source);
            this._source.CleanUp();
            this._source = null;
        }
        if (Singleton<GameManager>.HasInstance())
        {
            GameManager instance = Singleton<GameManager>.Instance;
            // Removing through a new delegate works because delegates compare equal when they have
            // the same target and method.
            instance.OnGameStateChange = (GameManager.GameStateChangeEvent) Delegate.Remove(instance.OnGameStateChange, new GameManager.GameStateChangeEvent(this.OnGameStateChange));
        }
    }
}
