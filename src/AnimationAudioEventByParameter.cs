using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
[SDKScript]
public class AnimationAudioEventByParameter : AnimationAudioEvent {
	/// <summary>
	/// Float animator parameter checked every update; the sound is allowed only while it is above
	/// MinimumValue.
	/// </summary>
	public string ParamName;
	public float MinimumValue;

    //this detects when the parameter rises above the value so it can start the sound
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		//is it above the threshold?
		if (animator.GetFloat(ParamName) > MinimumValue) {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            return;
		}
        
		//if we're still playing, we should kill it...
		//only if we're still the ORIGINAL session we started (we haven't died yet)
		if (_sourceSession != null && _sourceSession.SessionIndex == _sourceSessionIndex) {
			// The session is kept after cancelling and _hasFired stays set, so the sound does not
			// restart until the state is re-entered.
			_sourceSession.Cancel();
		}
		return;
	}
}
