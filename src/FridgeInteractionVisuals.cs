/*
 * Client visuals for a fridge: the StartUseClientVisual and EndUseClientVisual RPCs set a target
 * door angle of -45 or 0 degrees and play the opening or delayed closing clip, and Update swings
 * the door toward that target around its local up axis.
 */
using UnityEngine;

public class FridgeInteractionVisuals : HurtMonoBehavior
{
	private void Awake()
	{
		this._source = base.gameObject.GetComponent<AudioSource>();
		this._source.outputAudioMixerGroup = AudioManager.Instance.GetMixerGroupForType(EAudioMixerGroup.SFX);
	}

	public void Update()
	{
		if (Mathf.Approximately(this._currentRotation, this._targetRotation))
		{
			return;
		}
		// Moves at most RotationSpeed degrees per second toward the target.
		this._currentRotation = Mathf.MoveTowards(this._currentRotation, this._targetRotation, this.RotationSpeed * Time.deltaTime);
		this.Door.localRotation = Quaternion.AngleAxis(this._currentRotation, Vector3.up);
	}

	[uLink.RPC]
	public void StartUseClientVisual()
	{
		this._targetRotation = -45f;
		this._source.enabled = true;
		this._source.clip = this.OpeningSound;
		this._source.Play();
	}

	[uLink.RPC]
	public void EndUseClientVisual()
	{
		this._targetRotation = 0f;
		this._source.clip = this.ClosingSound;
		this._source.PlayDelayed(this.ClosingSoundDelay);
	}

	public Transform Door;

	public Transform Handle;

	public float RotationSpeed = 0.1f;

	public float ClosingSoundDelay = 0.3f;

	public AudioClip OpeningSound;

	public AudioClip ClosingSound;

	private AudioSource _source;

	private float _targetRotation;

	private float _currentRotation;
}
