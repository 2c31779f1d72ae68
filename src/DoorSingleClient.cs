/*
 * Client side of a single door. The DOP RPC applies the state sent by the server, starts the swing
 * and sets the interaction verb to the opposite action.
 */
using uLink;
using UnityEngine;

public class DoorSingleClient : DoorSingle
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
		// After the swing, the collider is on only when the door is closed.
		this.DoorCollider.enabled = !open;
	}

	[uLink.RPC]
	public void DOP(bool isOpen, double networkTime)
	{
		this.IsOpen = isOpen;
		this.SetState(isOpen);
		this._usable.DisplayData.InteractionVerb = ((!this.IsOpen) ? EInteractionVerb.Open : EInteractionVerb.Close);
		// Sound plays only for RPCs less than a second old by server time, so older buffered
		// copies stay silent.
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
