/*
 * Client side of the garage door. DOP applies the server's state, starts the movement and, for
 * recent RPCs, starts a movement sound session. FinishMove ends that session with a clunk.
 */
using uLink;
using UnityEngine;

public class GarageDoorClient : GarageDoor
{
	public AudioClip MoveSound;
	public AudioClip ClunkSound;
	public ImpulseSoundConfig MoveSoundConfig;
	public ImpulseSoundConfig ClunkSoundConfig;
	private BaseUsableDeviceClient _usable;
	private AudioSourceSession _currentSession;

	private void Awake()
	{
		this._usable = base.GetComponent<BaseUsableDeviceClient>();
		// With no session yet, this call plays nothing.
		this.UpdateAudio(false);
	}

	protected override void FinishMove(bool open)
	{
		this.UpdateAudio(false);
		this.DoorCollider.enabled = !open;
	}

	[uLink.RPC]
	public void DOP(bool isOpen, double networkTime)
	{
		this.IsOpen = isOpen;
		this.SetState(isOpen);
		this._usable.DisplayData.InteractionVerb = ((!this.IsOpen) ? EInteractionVerb.Open : EInteractionVerb.Close);
		// An RPC counts as recent when it is less than five seconds old by server time.
		if (NetworkTime.serverTime - networkTime < 5.0)
		{
			this.UpdateAudio(true);
		}
	}

	private void UpdateAudio(bool isMoving)
	{
		if (isMoving)
		{
			// At most one movement session is kept, so repeated DOP calls during a move do not
			// stack sounds.
			if (this._currentSession == null)
			{
				if (this.MoveSoundConfig == null)
				{
					return;
				}
				this._currentSession = Singleton<AudioManager>.Instance.Play(this.MoveSoundConfig, base.transform.position, false, null, float.MaxValue);
			}
		}
		else if (this._currentSession != null && this.ClunkSoundConfig != null)
		{
			// The clunk and the cancel happen only when a session exists and a clunk config is
			// set.
			Singleton<AudioManager>.Instance.Play(this.ClunkSoundConfig, base.transform.position, false, null, -1f);
			this._currentSession.Cancel();
			this._currentSession = null;
		}
	}
}
