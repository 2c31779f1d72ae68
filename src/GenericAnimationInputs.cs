/*
 * Feeds a creature Animator from movement and attack events on clients. SetVelocity stores the
 * velocity, and Update eases a speed toward its magnitude, sets Speed, plays alert sounds and
 * fires a pending Attack trigger. AttackAtTime either schedules that trigger or, with
 * StretchAttackAcrossLeap, fires it at once with AttackSpeed fitted to the time left. An
 * unassigned Animator is looked up among children on the next Update or SetResting.
 */
using UnityEngine;
using uLink;

public class GenericAnimationInputs : HurtMonoBehavior, IMovementResultHandler, ICreatureAnimationInputs {
    public Animator Animator;
    public bool StretchAttackAcrossLeap = false;
    public bool PlayConstantlyWhileMoving = false;
	
	Vector3 _currentVelocity = Vector3.zero;
	float _currentSpeed = 0;
	float _attackTime = 0;

    private ICreatureSoundManager _soundManager;
    public float AttackAnimationTime = 0;

    public float MaxDecreaseSpeedChangeSpeed = 10;
    
    public bool UpdateAnimatorOnDie = false;

    void Awake()
    {
        // Die and Update call this sound manager, so one must be found here.
        _soundManager = gameObject.GetComponentByInterface<ICreatureSoundManager>();
    }

    public bool DoAttackInUpdate = true;
    public float StartEndAttackFixedTimeOffset = 0;
    void OnNetInstantiate()
    {
        // Clears speed so a newly instantiated creature starts idle.
        _currentVelocity = Vector3.zero;
        _currentSpeed = 0;
        if (Animator != null)
        {
            Animator.SetFloat("Speed", 0);
        }
    }

	public void Die()
	{
		if (!Animator.enabled)
			return;
		
		Animator.SetTrigger("Dead");
        _soundManager.GetAudioSource().enabled = false;
        if(UpdateAnimatorOnDie)
        {
            Animator.Update(Time.deltaTime);
        }
	}
    public void SetCrouchHeight(float value)
    {

    }

    public void SetSightedAmount (float sightedAmount)
    {

    }

	public void SetTrigger(string trigger)
	{
		if (!Animator.enabled)
			return;
		
		Animator.SetTrigger(trigger);
	}

	public void ClearResting()
	{
		Animator.SetBool("Eating", false);
	}
	public void SetResting(bool isResting)
	{
		if (Animator == null)
		{
			Animator = GetComponentInChildren<Animator>();
			return;
		}
		
		if (!Animator.isActiveAndEnabled)
			return;
		
		
		Animator.SetBool("Eating", isResting);
	}

	public void SetLean (float lean)
	{
	}

	public void Respawn ()
	{
		if (!Animator.enabled)
			return;
		
		Animator.SetTrigger("idleBreathe");
	}

    public float MaxLeanAngle = 45f;
    public bool DisableVelocityWhileAttacking = false;
    private float _attackingTillTime;
	void Update () {
		if(uLink.Network.isServer){
			return;
		}
		
		if (Animator == null)
		{
            Animator = GetComponentInChildren<Animator>();
			return;
		}
		
		if (!Animator.isActiveAndEnabled)
			return;

		float prevSpeed = _currentSpeed;
		float currentMagnitude = _currentVelocity.magnitude;
		float prevCurrentSpeed = _currentSpeed;
        
        // Gaps smaller than MaxDecreaseSpeedChangeSpeed snap to the target, and larger ones move
        // by that amount per frame. Example: from 0 toward 25 with a step of 10 the speed goes 10,
        // 20, 25.
        if (DisableVelocityWhileAttacking && _attackingTillTime > Time.time)
        {
            _currentSpeed = 0;
        }
		else if (Mathf.Abs(_currentSpeed - currentMagnitude) < MaxDecreaseSpeedChangeSpeed)
		{
			_currentSpeed = currentMagnitude;
		}
        else
        {
            _currentSpeed += (MaxDecreaseSpeedChangeSpeed * (_currentSpeed < currentMagnitude ? 1 : -1));
        }
        
        
        if (Animator.gameObject.activeSelf)
        {
            // With PlayConstantlyWhileMoving the alert plays every frame at speed 4 or more;
            // otherwise there is a 50% chance when speed first crosses 4.
            if (PlayConstantlyWhileMoving && _currentSpeed >= 4)
            {
                _soundManager.PlayAlert();
            }
            else if (prevCurrentSpeed < 4 && _currentSpeed >= 4 
                     && UnityEngine.Random.value > 0.5f)
            {
                _soundManager.PlayAlert();
            }
        }

        if (System.Math.Abs(_currentSpeed - prevSpeed) > 0.01f)
        {
		    // Sent only on a change above 0.01, and divided by X scale so larger creatures play
		    // slower for the same speed.
		    Animator.SetFloat("Speed", _currentSpeed / transform.localScale.x);
        }
		
		// Fires AttackAnimationTime seconds before the scheduled time; -1 marks nothing pending.
		if (_attackTime > 0 && _attackTime - AttackAnimationTime < Time.time)
		{
			Animator.SetTrigger("Attack");
			_attackTime = -1;
		}
	}

	public void AttackAtTime(float time)
	{
        if (StretchAttackAcrossLeap)
        {
            var currentTime = Time.time;
            // Example: an attack 1 s away with a 0.2 offset gives 0.8 s and an AttackSpeed of
            // 1.25; the 0.05 s floor caps the speed at 20.
            var attackAnimSpeed = 1.0f / Mathf.Max(0.05f, (time - currentTime - StartEndAttackFixedTimeOffset));

            var walkSpeed = attackAnimSpeed;
            Animator.SetFloat("AttackSpeed", walkSpeed);
            Animator.SetTrigger("Attack");
            _attackingTillTime = time;
            _attackTime = -1;
            return;
        }
        _attackTime = time;
	}

	public void SetVelocity(Vector3 velocity)
	{
		_currentVelocity = velocity;
	}

	public void SetIsGrounded(bool isGrounded, bool fromJump)
	{
		
	}
}
