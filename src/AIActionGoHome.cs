/*
 * A leash behaviour that returns the agent to the position it held when initialized. GetPriority
 * measures the distance from home and counts leash time down while the agent is beyond the leash
 * distance. Once that time runs out it returns 999; otherwise it returns -10. While focused, Think
 * re-issues the move home every 8 seconds, or at once after a failed move request.
 */
using UnityEngine;

public class AIActionGoHome : AIBaseAction, IIntentionGoHome
{
    /// <summary>
    /// The defaults are a 60-unit leash, compared squared to avoid a square root, and 20 seconds
    /// outside the leash before heading home. SetData replaces both values.
    /// </summary>
    private float _leashDistanceSquared = 60f * 60f;
    private float _distanceSquared;
    private float _leashTimeLeft;
    private float _leashTime = 20;
    private float _lastTime;
    private Vector3 _homePosition;

    private bool _reset;
    private float _nextRepath;

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
        _homePosition = _entity.Transform.position;
    }


    public void SetData(float leashDistance, float leashTime)
    {
        _leashDistanceSquared = leashDistance * leashDistance;
        _leashTime = leashTime;
    }

    public void SetLocation(Vector3 position, float leash)
    {
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (_reset || _nextRepath < Time.time)
        {
            SendHome();
        }

        return EThinkSpeed.Normal;
    }

    protected override string GetDebugMessage()
    {
        return "Distance " + Mathf.Sqrt(_distanceSquared);
    }

    public float GetPriority()
    {
        float currentTime = Time.time;
        // delta is the real time since the previous GetPriority call, so the countdown advances
        // only as often as priority is polled. The first call measures from time 0.
        float delta = currentTime - _lastTime;
        _lastTime = currentTime;

        _distanceSquared = (_entity.Transform.position - _homePosition).sqrMagnitude;
        
        if(_distanceSquared > _leashDistanceSquared)
        {
            // Leash time is refilled only while the agent is inside the leash, and it starts at 0.
            _leashTimeLeft -= delta;
        }
        else
        {
            _leashTimeLeft = _leashTime;
        }

        // With the defaults, an agent that stays past 60 units for more than 20 seconds of polling
        // gets 999. Stepping back inside refills the timer, and the result returns to -10.
        if(_leashTimeLeft < 0)
        {
            return 999;
        }

        return -10;
    }

    public void GainFocus()
    {
        SendHome();
    }

    private void SendHome()
    {
        // If MoveTowards returns false, _reset is set and the next Think retries at once. On
        // success, the next repath is due 8 seconds later.
        _reset = !_entity.ControlAdapter.MoveTowards(_homePosition, EAIIntentionUrgency.Leap);

        if (!_reset)
        {
            _nextRepath = Time.time + 8;
        }
    }

    public void LoseFocus()
    {
        // Forces SendHome on the next Think, even if the 8-second repath time has not come yet.
        _reset = true;
    }
}
