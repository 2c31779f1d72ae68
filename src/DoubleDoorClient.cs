/*
 * Client side of the double door. DOP takes the server's state, swings both leaves and sets the
 * interaction verb to the opposite action.
 */
using uLink;
using UnityEngine;

public class DoubleDoorClient : DoubleDoor
{
	public ImpulseSoundConfig OpenSoundConfig;
	public ImpulseSoundConfig CloseSoundConfig;
	private BaseUsableDeviceClient _usable;

	private void Awake()
	{
		this._usable = base.GetComponent<BaseUsableDeviceClient>();
	}

	protected override void FinishMove(bool open)
	{
		// The collider ends up on only for a closed door.
		this.DoorCollider.enabled = !open;
	}

	[uLink.RPC]
	public void DOP(bool isOpen, double networkTime)
	{
		this.IsOpen = isOpen;
		this.SetState(isOpen);
		this._usable.DisplayData.InteractionVerb = ((!this.IsOpen) ? EInteractionVerb.Open : EInteractionVerb.Close);
		// Sound needs an RPC less than one second old by server time, so replayed buffered calls
		// stay silent.
		if (NetworkTime.serverTime - networkTime < 1.0)
		{
			ImpulseSoundConfig impulseSoundConfig = (!isOpen) ? this.CloseSoundConfig : this.OpenSoundConfig;
			if (impulseSoundConfig != null)
			{
				Singleton<AudioManager>.Instance.PlayScheduled(impulseSoundConfig, base.transform.position, (!this.IsOpen) ? 0.5f : 0f, -1f);
			}
		}
	}
}
