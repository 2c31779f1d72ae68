using System;
using UnityEngine;

/// <summary>
/// Plays a sound once per state entry when normalized time reaches NormalizedTime, slightly early
/// to offset audio latency.
/// </summary>
[SDKScript(Full=true)]
public class AnimationAudioEvent : StateMachineBehaviour {
	// Specifies when to play the sound
	[Range(0f,1f)]
	public float NormalizedTime;

	// Sound to play
	public ImpulseSoundConfig Sound;

	// Stop the sound when the state exits
	public bool KillOnTransitionOut;

	// should this play 2d instead of 3d?
	public bool Force2d;

	// allow this to play while in transition, defaults to false
	public bool AllowDuringTransition;

	/// <summary>
	/// Lead time is added to normalized time, so it is a fraction of the clip, equal to 0.02
	/// seconds only for a one-second state.
	/// </summary>
	private const float AUDIO_LEADTIME = 0.02f; //in seconds

    protected bool _hasFired;
	protected AudioSourceSession _sourceSession;
	protected int _sourceSessionIndex;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		//this is a new state, we haven't played
		_hasFired = false;
		// Dropping the old session means exiting a later state will not cancel a sound from an
		// earlier one.
		_sourceSession = null;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		//0.02 is equal to 1 frame at 50fps
		//if we're already firing, or we're in a transition (default behaviour is to not fire)...
		if (_hasFired || (!AllowDuringTransition && animator.IsInTransition(layerIndex))) {
			//then do nothing
			return;
		}

		// With NormalizedTime 0.5, fires once normalizedTime reaches 0.48.
		if (stateInfo.normalizedTime + AUDIO_LEADTIME >= NormalizedTime) {
			if(Sound == null) {
				Debug.LogWarning("Missing sound in animation audio event " + animator.gameObject.name);
				// Marked fired so the warning logs once per state entry, not every frame.
				_hasFired = true;
				return;
			}

			//otherwise play the sound if we haven't yet
			Transform tr = animator.transform;
			
			//play the sound using the audiomanager
			_sourceSession = Singleton<AudioManager>.Instance.Play(Sound, tr.position, false);

			//if we managed to get a sourcesession...
			if(_sourceSession != null) {
				//we should track it so it follows the animation around
				_sourceSession.Tracker.StartTracking(tr);

				//should we be forcing it 2d?
				_sourceSession.Source.spatialBlend = (Force2d ? 0f : 1f);

				//keep track of this source session in case it dies before we Cancel it...
				_sourceSessionIndex = _sourceSession.SessionIndex;
			}

			//either way...
			_hasFired = true;
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		//if the sound's been fired and we want to stop it on transition...
		if (_sourceSession != null && KillOnTransitionOut) {
			//then Cancel it, if we still have the same source session
			if(_sourceSession.SessionIndex == _sourceSessionIndex) {
				// The index check skips cancelling a pooled source that has been reused by another
				// sound since.
				_sourceSession.Cancel();
			}
		}
	}
}
