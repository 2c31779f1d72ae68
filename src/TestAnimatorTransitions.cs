/*
 * Test component, driven from the inspector, that logs an Animator's transition progress and
 * current state name each frame. Once Timeout has run down, it advances the active state's
 * position value. Ticking SwitchState flips CurrentState and cross-fades over one normalized unit.
 */
using UnityEngine;

public class TestAnimatorTransitions : HurtMonoBehavior
{
    public void Awake()
    {
        this._animator = base.GetComponent<Animator>();
    }

    public void Update()
    {
        if (this.Timeout > 0f)
        {
            this.Timeout -= Time.deltaTime;
            return;
        }
        if (!this.CurrentState)
        {
            // Divides by the speed, so ASpeed 1 adds one unit per second and BSpeed 5 adds 0.2
            // units per second.
            this.NormalizedPositionA += Time.deltaTime / this.ASpeed;
        }
        else
        {
            this.NormalizedPositionB += Time.deltaTime / this.BSpeed;
        }
        if (this.SwitchState)
        {
            this.CurrentState = !this.CurrentState;
            // Cross-fades to "B" whichever way CurrentState flips.
            this._animator.CrossFade("B", 1f, 0, 0f);
            Debug.Log("Switching to " + ((!this.CurrentState) ? "A" : "B"));
        }
        Debug.Log(this._animator.GetAnimatorTransitionInfo(0).normalizedTime);
        Debug.Log((!this._animator.GetCurrentAnimatorStateInfo(0).IsName("A")) ? "B" : "A");
        // Clears the flag, so each tick of SwitchState triggers only one switch.
        this.SwitchState = false;
    }

    public float NormalizedPositionA;

    public float NormalizedPositionB;

    public float ASpeed = 1f;

    public float BSpeed = 5f;

    public float Timeout;

    public float Value;

    public bool SwitchState;

    public bool CurrentState;

    private Animator _animator;
}
