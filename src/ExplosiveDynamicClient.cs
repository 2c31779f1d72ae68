/*
 * Client-side presentation of an explosive. It mirrors the armed state that the server sends
 * through the buffered SyncArmed RPC and swaps the standby and armed indicator buttons. While
 * armed, it blinks a light and beeps at an interval that shrinks as its own local countdown to
 * TimeTilExplosion runs out. It also keeps the interaction verb on the usable device in step with
 * the armed state.
 */
using UnityEngine;
using uLink;

public class ExplosiveDynamicClient : HurtMonoBehavior
{
	private void Awake()
	{
		this._usable = base.GetComponent<BaseUsableDeviceClient>();
	}

	private void OnNetInstantiate()
	{
		base.enabled = true;
		if (StandbyButton)
		{
			this.StandbyButton.SetPowered(true);
		}
		if (ArmedButton)
		{
			this.ArmedButton.SetPowered(false);
		}
		if (Light)
		{
			this.Light.enabled = false;
		}
		this.SyncArmed(false);
	}

	private void Update()
	{
		if (!this.IsArmed)
		{
			return;
		}
		float time = Time.time;
		if (this._nextLightChange < time)
		{
			if (this._lightOn)
			{
				this._lightOn = false;
				// Off time is a tenth of the remaining time: 30 s left gives a 3 s pause and 5 s
				// gives 0.5 s, so blinking speeds up near detonation, while each on phase lasts
				// 0.1 s.
				this._nextLightChange = time + (this._explodeTime - time) / 10f;
			}
			else
			{
				if (this.BeepAudio)
				{
					AudioManager.Instance.Play(this.BeepAudio, base.transform.position, false, null, -1f);
				}
				this._lightOn = true;
				this._nextLightChange = time + 0.1f;
			}
			if (this.Light)
			{
				this.Light.enabled = this._lightOn;
			}
			if (this.ArmedButton)
			{
				this.ArmedButton.Luminance = ((!this._lightOn) ? 2 : 100);
				this.ArmedButton.SetPowered(true);
			}
		}
	}

	[uLink.RPC]
	private void BeginAction(bool isArmed, uLink.NetworkMessageInfo info)
	{
	}

	[uLink.RPC]
	private void SyncArmed(bool isArmed)
	{
		if (isArmed && !this.IsArmed)
		{
			if (this.StandbyButton && this.ArmedButton)
			{
				this.StandbyButton.SetPowered(false);
				this.ArmedButton.SetPowered(true);
			}
			// The countdown starts from when this client receives the arm message.
			this._explodeTime = Time.time + this.TimeTilExplosion;
			if (this._usable)
			{
				this._usable.ClientCloseInteraction();
			}
		}
		if (!isArmed && this.IsArmed && this.StandbyButton && this.ArmedButton)
		{
			this.StandbyButton.SetPowered(true);
			this.ArmedButton.SetPowered(false);
		}
		this.IsArmed = isArmed;
		if (this._usable != null)
		{
			this._usable.DisplayData.InteractionVerb = ((!this.IsArmed) ? EInteractionVerb.Arm : EInteractionVerb.Diffuse);
		}
	}

	private float _explodeTime;

	private bool _lightOn;

	private float _nextLightChange;

	private BaseUsableDeviceClient _usable;

	public MachineComponentLuminance ArmedButton;

	public ImpulseSoundConfig BeepAudio;

	public bool IsArmed;

	public Light Light;

	public MachineComponentLuminance StandbyButton;

	public float TimeTilExplosion = 30f;
}
