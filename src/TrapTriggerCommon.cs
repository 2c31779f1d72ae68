/*
 * Shared logic for a trap's trigger volume. It ignores contacts during the first InitialWaitTime
 * seconds, reacts only to the enter or exit event chosen by TriggerOn, and passes the collider to
 * the subclass's Trigger method. A true result latches the trap so later contacts are ignored,
 * unless AllowMultipleTriggers is set; enabling the component clears the latch.
 */
using UnityEngine;

public abstract class TrapTriggerCommon : HurtMonoBehavior
{
    public TrapTriggerType TriggerOn;

    public bool AllowMultipleTriggers;

    /// <summary>
    /// Grows only in frames where Update runs and is not reset in OnEnable, so time spent disabled
    /// does not count and re-enabling does not restart the wait.
    /// </summary>
    protected float _timeAlive = 0f;

    public float InitialWaitTime = 1f;

    private bool _triggered;

    protected abstract bool Trigger(Collider other);

    private void Update()
    {
        _timeAlive += Time.deltaTime;
    }

    public void OnEnable()
    {
        _triggered = false;
    }

    protected void OnTriggerExit(Collider other)
    {
        if (_timeAlive < InitialWaitTime)
            return;
        if (TriggerOn != TrapTriggerType.Exit)
            return;
        DoTrigger(other);
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (_timeAlive < InitialWaitTime)
            return;
        if (TriggerOn != TrapTriggerType.Enter)
            return;
        DoTrigger(other);
    }

    private void DoTrigger(Collider other)
    {
        if (!AllowMultipleTriggers && _triggered)
        {
            return;
        }

        // The subclass result decides the latch: false keeps the trap open for the next contact,
        // true blocks further contacts unless AllowMultipleTriggers is set.
        _triggered = Trigger(other);
    }
}
