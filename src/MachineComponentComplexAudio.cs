/*
 * Plays a machine's sounds on the client as an IClientMachineComponent. Powering on plays the
 * start clip and schedules the loop to begin when the start clip ends; powering off plays the stop
 * clip and cancels the loop. Broken and Fixed messages swap the loop for the broken loop and back
 * again. The single running loop is held in _lastSession, so each swap cancels it first.
 */
using UnityEngine;

public class MachineComponentComplexAudio : HurtMonoBehavior, IClientMachineComponent {

	public ImpulseSoundConfig LoopClip;
	public ImpulseSoundConfig StartClip;
	public ImpulseSoundConfig StopClip;
	public ImpulseSoundConfig BrokenLoop;
	public ImpulseSoundConfig OnBrokenClip;

	private bool _powered;

	private AudioSourceSession _lastSession;

	#region IClientMachineComponent implementation

	public void SetPowered(bool powered) {
		// Repeated calls with the same state do nothing, so clips are not restarted.
		if (powered == this._powered) {

			return;

		}
		this._powered = powered;

		if (this._powered) {
			var startPlay = Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(this.StartClip, transform.position, 0f, transform);
			// The delay is the start clip's length, so the loop follows the start sound without
			// overlap.
			this._lastSession = Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(this.LoopClip, this.transform.position, startPlay.Source.clip.length, this.transform, false, float.MaxValue);

		} else {
			
			Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(this.StopClip, transform.position, 0f, transform);
			this.CancelLastSession();

		}

	}

	public void SendMachineMessage(EMachineMessage message, object param = null) {

		switch (message) {

		case EMachineMessage.Broken:

			if (this.OnBrokenClip != null) {
				Singleton<AudioManager>.Instance.Play(this.OnBrokenClip, transform.position, false, null, -1.0f);
			}

			if (this.BrokenLoop != null) {

                this.CancelLastSession();
                this._lastSession = Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(this.BrokenLoop, this.transform.position, 0f, this.transform, false, float.MaxValue);

			}

			break;

		case EMachineMessage.Fixed:

			this.CancelLastSession();
			this._lastSession = Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(this.LoopClip, this.transform.position, 0f, this.transform, false, float.MaxValue);

			break;

		}

	}

	#endregion

	#region MonoBehaviour

	public void OnEnable() {

		this.SetPowered(false);

	}

	public void OnDisable() {
		
		this.CancelLastSession();


	}

	#endregion

	private void CancelLastSession() {

		if (this._lastSession != null) {
			this._lastSession.Cancel();
			// Clearing the reference keeps later cancels from touching a session that has already
			// stopped.
			this._lastSession = null;
		}

	}


}
