/*
 * Receives movement results and turns them each frame into Animator flags. Standing nearly still
 * on the ground sets Grounded and RandomLook. Otherwise both are cleared and Flap may be set. If
 * no Animator is assigned, it is looked up among the children.
 */
using UnityEngine;
using UnityEngine.UI;

public class RafagaAnimationInputs : HurtMonoBehavior, IMovementResultHandler
{
    public Animator Animator;

    public Vector3 CurrentDirection;
    public Vector3 CurrentVelocity;
    public bool IsGrounded;

    private EntityStats _stats;

    /// <summary>
    /// Die and Respawn use Animator directly, so it must already be assigned by the inspector,
    /// SetResting or an earlier Update.
    /// </summary>
    public void Die()
    {
        Animator.SetTrigger("Dead");
    }

    public void SetCrouchHeight(float value)
    {
    }

    public void SetSightedAmount(float sightedAmount)
    {
    }

    public void SetResting(bool isResting)
    {
        if (Animator == null)
            Animator = GetComponentInChildren<Animator>();
    }

    public void SetLean(float lean)
    {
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

    private void Start()
    {
        if (uLink.Network.isServer)
        {
            _stats = GetComponent<EntityStats>();
            // On the server this needs an EntityStats component on the same object.
            _stats.OnEventPublished += StatsOnEventPublished;
        }
    }

    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
    }

    public void Respawn()
    {
        IsGrounded = true;
        Animator.SetBool("Grounded", IsGrounded);
        Animator.SetBool("RandomLook", true);
    }

    private void Update()
    {
        if (Animator == null)
        {
            Animator = GetComponentInChildren<Animator>();
            return;
        }

        var velMagSqr = CurrentVelocity.sqrMagnitude;

        // A squared magnitude below 1 means a speed under 1, and comparing squares avoids a square
        // root.
        if (IsGrounded && velMagSqr < 1f)
        {
            Animator.SetBool("Grounded", true);
            Animator.SetBool("RandomLook", true);
            return;
        }

        Animator.SetBool("Grounded", false);
        Animator.SetBool("RandomLook", false);

        // This value is updated from its own previous result, not from the previous frame's
        // velocity.
        deltaYVelocity = CurrentVelocity.y - deltaYVelocity;

        // Flap is set when the value exceeds 0.1 or the speed is under 3, and this class only ever
        // sets it to true.
        if (deltaYVelocity > 0.1f || velMagSqr < 3.0f * 3.0f)
            Animator.SetBool("Flap", true);
    }

    private float deltaYVelocity;
}
