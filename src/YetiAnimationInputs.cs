/*
 * Client-side animation driver for a creature. Velocity from movement results is smoothed into the
 * Animator's Speed, a scheduled attack triggers ahead of its time, and fast movement sometimes
 * plays an alert sound. Most handler calls are accepted and ignored.
 */
using UnityEngine;

public class YetiAnimationInputs : HurtMonoBehavior, IMovementResultHandler, ICreatureAnimationInputs
{
    public Animator Animator;

    public Vector3 CurrentVelocity;
    public float CurrentSpeed = 0f;
    public float MaxDecreaseSpeedChangeSpeed = 10f;

    private float _attackTime = 0f;
    
    public float AttackAnimationTime = 0f;

    private ICreatureSoundManager _soundManager;

    private void Awake()
    {
        _soundManager = gameObject.GetComponentByInterface<ICreatureSoundManager>();
    }

    private void OnNetInstantiate()
    {
        CurrentVelocity = Vector3.zero;
    }

    public void Die()
    {
    }

    public void SetCrouchHeight(float value)
    {
    }

    public void SetSightedAmount(float sightedAmount)
    {
    }

    public void SetTrigger(string trigger)
    {
        Animator.SetTrigger(trigger);
    }

    public void ClearResting()
    {
    }

    public void SetResting(bool isResting)
    {
    }

    public void SetLean(float lean)
    {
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
            return;
        }

        if (!Animator.enabled)
        {
            return;
        }

        var targetSpeed = CurrentVelocity.magnitude;
        // The step is applied per frame and not scaled by time. From 0 toward 15 with the default
        // 10, Speed reads 10, then 15.
        this.CurrentSpeed = Mathf.MoveTowards(this.CurrentSpeed, targetSpeed, MaxDecreaseSpeedChangeSpeed);

        Animator.SetFloat("Speed", CurrentSpeed);

        // The attack fires AttackAnimationTime seconds early. Scheduled at 12 with 0.5, it
        // triggers on the first frame after 11.5, and -1 stops it from repeating. A time of 0 or
        // less never fires.
        if (_attackTime > 0 && _attackTime - AttackAnimationTime < Time.time)
        {
            Animator.SetTrigger("Attack");
            Animator.SetFloat("AttackSide", Mathfx.Flip());
            _attackTime = -1f;
        }

        var audioSource = _soundManager.GetAudioSource();
        // While the sound source is idle and speed is at least 4, each frame has a one-in-five
        // chance to play the alert.
        if (!audioSource.isPlaying && Animator.gameObject.activeSelf && CurrentSpeed >= 4f &&
            Random.value > 0.8f)
        {
            _soundManager.PlayAlert();
        }
    }

    public void AttackAtTime(float time)
    {
        _attackTime = time;
    }

    public void SetVelocity(Vector3 velocity)
    {
        CurrentVelocity = velocity;
    }

    public void SetTargetDirection(Vector3 direction)
    {
    }

    public void SetIsGrounded(bool isGrounded, bool fromJump)
    {
    }
}
