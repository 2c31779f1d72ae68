/*
 * Drives a creature's Animator and sounds on clients from movement and attack input. Movement
 * handlers store velocity, direction and grounding. Update returns at once on the server;
 * otherwise it smooths the speed toward the velocity's magnitude, feeds it to the Animator as
 * Speed, plays an alert clip when the creature starts moving fast, and fires the attack animation
 * scheduled by AttackAtTime. OnNetInstantiate starts a coroutine that repeats ambient clips on
 * non-server instances.
 */
using System.Collections;
using UnityEngine;

public class ForestJalvavoAnimationInputs : HurtMonoBehavior, IMovementResultHandler, ICreatureAnimationInputs
{
	public Animator Animator;

	public Vector3 CurrentVelocity = Vector3.zero;

	public Vector3 CurrentDirection;

	public bool IsGrounded;

	public float CurrentSpeed;

	public float MaxIncreaseSpeedChangeSpeed = 15f;

	public float MaxDecreaseSpeedChangeSpeed = 10f;

	public float MaxResetAngleSpeed = 100f;

	public float MaxLeanAngle = 45f;

	public ESoundGroupType AmbientSound;

	public ESoundGroupType AlertSound;

	private float _attackTime;

	/// <summary>
	/// How many seconds before the scheduled attack time Update starts the attack animation.
	/// </summary>
	public float AttackAnimationTime;

	public float _lastTurnSpeed;

	public bool PlayConstantlyWhileMoving;

	private float _timeSinceLastAttack;

	public ESoundGroupType AttackSound = ESoundGroupType.TokarSpit;

	public AudioSource SoundSource;

	private void OnNetInstantiate()
	{
		CurrentVelocity = Vector3.zero;
		if (!uLink.Network.isServer)
		{
			// Looping is turned off because AmbientSoundLoop and Update choose and start each clip
			// themselves.
			SoundSource.loop = false;
			StartCoroutine(AmbientSoundLoop());
		}
	}

	private void OnEnable()
	{
		if ((bool)SoundSource)
		{
			SoundSource.enabled = true;
		}
	}

	public void Die()
	{
		if (Animator.enabled)
		{
			Animator.SetTrigger("Dead");
			SoundSource.enabled = false;
		}
	}

	public void SetCrouchHeight(float value)
	{
	}

	public void SetSightedAmount(float sightedAmount)
	{
	}

	public void SetTrigger(string trigger)
	{
		if (Animator.enabled)
		{
			Animator.SetTrigger(trigger);
		}
	}

	public void ClearResting()
	{
		Animator.SetBool("Eating", false);
	}

	public void SetResting(bool isResting)
	{
		// When the Animator is missing it is only fetched here; the Eating flag is not set until a
		// later call.
		if (Animator == null)
		{
			Animator = GetComponentInChildren<Animator>();
		}
		else if (Animator.isActiveAndEnabled)
		{
			Animator.SetBool("Eating", isResting);
			if (isResting)
			{
				Animator.SetBool("Charging", false);
			}
		}
	}

	public void SetLean(float lean)
	{
	}

	public void Respawn()
	{
		if (Animator.enabled)
		{
			Animator.SetTrigger("idleBreathe");
		}
	}

	private void Update()
	{
		if (uLink.Network.isServer)
		{
			return;
		}
		if (Animator == null)
		{
			Animator = GetComponentInChildren<Animator>();
		}
		else
		{
			if (!Animator.enabled)
			{
				return;
			}
			float magnitude = CurrentVelocity.magnitude;
			float currentSpeed = CurrentSpeed;
			// Speed snaps to the target when it is within MaxDecreaseSpeedChangeSpeed; otherwise
			// it moves that much per frame toward it, not scaled by frame time. From 0 toward 25
			// it goes 10, 20, then 25.
			if (Mathf.Abs(CurrentSpeed - magnitude) < MaxDecreaseSpeedChangeSpeed)
			{
				CurrentSpeed = magnitude;
			}
			else
			{
				CurrentSpeed += MaxDecreaseSpeedChangeSpeed * ((!(CurrentSpeed < magnitude)) ? (-1f) : 1f);
			}
			if (!SoundSource.isPlaying && Animator.gameObject.activeSelf && SoundSource != null && SoundSource.enabled)
			{
				if (PlayConstantlyWhileMoving && CurrentSpeed >= 4f)
				{
					SoundSource.clip = Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AlertSound);
					SoundSource.Play();
				}
				else if (currentSpeed < 4f && CurrentSpeed >= 4f && Random.value > 0.5f)
				{
					SoundSource.clip = Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AlertSound);
					SoundSource.Play();
				}
			}
			Animator.SetFloat("Speed", CurrentSpeed);
			// Starts the attack AttackAnimationTime seconds early: with an attack at 10 and 0.4,
			// it fires once Time.time passes 9.6. Setting _attackTime to -1 makes it fire only
			// once.
			if (_attackTime > 0f && _attackTime - AttackAnimationTime < Time.time)
			{
				Animator.SetBool("Charging", true);
				Animator.SetTrigger("Attack");
				_attackTime = -1f;
				_timeSinceLastAttack = 0f;
			}
			// Charging stays on for about two seconds after the attack animation starts.
			if (_timeSinceLastAttack > 2f)
			{
				Animator.SetBool("Charging", false);
			}
			_timeSinceLastAttack += Time.deltaTime;
		}
	}

	public void AttackAtTime(float time)
	{
		_attackTime = time;
	}

	public IEnumerator AmbientSoundLoop()
	{
		yield return null;
		while (true)
		{
			if (!SoundSource.isPlaying && SoundSource.enabled)
			{
				SoundSource.clip = Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AmbientSound);
				SoundSource.Play();
			}
			// Random.Range with int arguments excludes the maximum, so waits are whole seconds
			// from 20 to 49.
			yield return new WaitForSeconds(Random.Range(20, 50));
		}
	}

	public void SetVelocity(Vector3 velocity)
	{
		CurrentVelocity = velocity;
	}

	public void SetTargetDirection(Vector3 direction)
	{
		CurrentDirection = direction;
	}

	public void SetIsGrounded(bool isGrounded, bool fromJump)
	{
		IsGrounded = isGrounded;
	}

	public void PlayFootstep()
	{
		if (SoundSource.isActiveAndEnabled)
		{
			SoundSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(EMaterialType.Dirt));
		}
	}

	public void PlayAttack()
	{
		if (SoundSource.isActiveAndEnabled)
		{
			SoundSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AttackSound), 0.3f);
		}
	}
}
