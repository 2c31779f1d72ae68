/*
 * Tracks a single threatening entity and answers it by fighting, fleeing or letting it go. Its
 * logic matches AIActionDealWithThreats line for line, but each instance keeps its own separate
 * state. Enemy perception is throttled to once per second and scored by bravery against
 * intimidation, and then by relationship sentiment. Think fades the resulting magnitude, which is
 * also this intention's priority, by one per second while it issues attack or flee commands.
 * Kills, focus loss, a vanished attacker or an Ignore result all lead to ThreatDealtWith, which
 * clears the state and stops movement.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class AIActionDealWithThreatsAsPack : AIBaseAction, IIntentionDealWithThreats
{
    private const float _coolOffSpeed = 1f;

    /// <summary>
    /// Values are clamped into 0..100; for example, assigning 120 stores 100.
    /// </summary>
    private float Magnitude
    {
        get { return _magnitude; }
        set
        {
            _magnitude = value;
            _magnitude = Mathf.Clamp(_magnitude, 0, 100);
        }
    }

    private Vector3 _attackVelocity;
    private ITrackedObject _attacker;
    private float _lastPerception;
    private float _magnitude;
    private enum ResponseType
    {
        NotYetCalculated,
        Ignore,
        Fight,
        Flight,
    }

    private ResponseType _currentResponseType = ResponseType.Ignore;

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
        // Subscribed on every Initialize and removed in OnDestroy; AIEntity calls these on each
        // network instantiate and destroy, so they must stay balanced.
        _perception.OnEnemyPerceived += AIPerception_OnPerceiveEnemy;
        _entity.ControlAdapter.TargetKilled += TargetKilled;
        Magnitude = 0;
        _lastPerception = 0;
        _currentResponseType = ResponseType.NotYetCalculated;
        _attacker = null;
        _attackVelocity = Vector3.zero;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_perception != null)
        {
            _perception.OnEnemyPerceived -= AIPerception_OnPerceiveEnemy;
        }
        if (_entity.ControlAdapter != null)
        {
            _entity.ControlAdapter.TargetKilled -= TargetKilled;
        }
    }

    private void TargetKilled()
    {
        ThreatDealtWith();
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        // Decays by deltaTime: a 2 s gap between thinks removes 2 points of priority.
        Magnitude -= (deltaTime * _coolOffSpeed);
        Magnitude = Mathf.Max(Magnitude, 0f);

        // Unity's overloaded == after the cast counts a destroyed attacker, a null attacker, and
        // one that is not a MonoBehaviour all as missing. The Fast return re-checks soon.
        if (_attacker as MonoBehaviour == null || _attacker.GetGameObject() == null)
        {
            ThreatDealtWith();
            return EThinkSpeed.Fast;
        }

        // This branch handles an attacker supplied through SetTargetExplicit, which arrives
        // without a computed response; the perception throttle may still skip it on this pass.
        if (_currentResponseType == ResponseType.NotYetCalculated)
        {
            if (_attacker != null && !_attacker.Equals(null))
            {
                AIPerception_OnPerceiveEnemy(_attacker);
            }

        }
        // At zero magnitude nothing is commanded, though the attacker is still held.
        if (Magnitude > 0f)
        {
            if (_currentResponseType == ResponseType.Fight)
            {
                _entity.ControlAdapter.AttackTarget(_attacker.GetGameObject());
            }
            else if (_currentResponseType == ResponseType.Flight)
            {
                _entity.ControlAdapter.Flee(_attacker.GetGameObject());
            }
            else if (_currentResponseType == ResponseType.Ignore)
            {
                ThreatDealtWith();
            }
            else
            {
                return EThinkSpeed.Normal;
            }
        }
        return EThinkSpeed.Normal;
    }
    public void GainFocus()
    {
        // A threat that has not been perceived for more than 2 seconds is discarded when this
        // intention regains focus.
        if (Time.time - _lastPerception > 2f)
        {
            ThreatDealtWith();
        }
    }

    public void LoseFocus()
    {
        ThreatDealtWith();
    }

    public void SetTargetExplicit(int target)
    {
        // Sets only the attacker; the response is computed on the next Think.
        _attacker = Singleton<EntityTracker>.Instance.GetObjectByUID(target);
    }

    public float GetPriority()
    {
        return Magnitude;
    }

    protected override string GetDebugMessage()
    {
        if (_attacker == null || _attacker.Equals(null))
        {
            return "Attacker is null";
        }
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("Attacker: {0}", _attacker.GetGameObject().name);
        builder.AppendFormat("\nResponse:{0}", _currentResponseType);
        builder.AppendFormat("\nVel{0}", _attackVelocity);
        return builder.ToString();
    }

    private void ThreatDealtWith()
    {
        _currentResponseType = ResponseType.NotYetCalculated;
        _attacker = null;
        Magnitude = 0;
        // Stopping the adapter ends any attack or flee that is still running.
        _entity.ControlAdapter.Stop();
    }

    private void AIPerception_OnPerceiveEnemy(ITrackedObject obj)
    {
        // Any enemy perceived within one second of the last accepted perception is ignored,
        // whichever enemy that was.
        if (!obj.GetGameObject() || Time.time - _lastPerception < 1f)
        {
            return;
        }
        _lastPerception = Time.time;
        ResponseType currentResponse;
        float mag;
        Vector3 velocity;
        GetResponseType(obj, _entity.transform.position, _entity.Stats, _perception, Magnitude, out mag, out currentResponse, out velocity);
        // An Ignore verdict does not replace the stored threat.
        if (currentResponse == ResponseType.Flight || currentResponse == ResponseType.Fight)
        {
            _attacker = obj;
            _attackVelocity = velocity;
            Magnitude = mag;
            _currentResponseType = currentResponse;
            // Forces an immediate re-think only while the action loop is waiting at Normal speed.
            if (_entity.CurrentActionThinkSpeed == EThinkSpeed.Normal)
            {
                _entity.ForceThink();
            }
        }
    }

    private static void GetResponseType(ITrackedObject obj, Vector3 myPosition, EntityStats myStats, AIPerception perception, float currentMagnitude, out float magnitude, out ResponseType type, out Vector3 velocity)
    {
        var diff = myPosition - obj.GetCachedPosition();
        // This is the direction from the attacker to this entity; the Ignore branch zeroes it.
        velocity = diff.normalized;
        var attackerStats = obj.GetGameObject().GetComponent<EntityStats>();
        var intimidation = attackerStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Intimidation).GetValue(true);
        var bravery = myStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Bravery).GetValue(true);
        if (bravery < intimidation)
        {
            // If bravery is below intimidation, the entity flees: with a current magnitude of 0
            // this gives 10, and with 12 it gives 13.
            magnitude = Mathf.Max(10f, currentMagnitude + 1f);
            type = ResponseType.Flight;
            return;
        }
        AIIRelationship relationship = perception.GetRelationship(obj);
        if (relationship != null && relationship.CurrentSentiment < 0f)
        {
            // A sentiment of -25 yields a fight with magnitude 25.
            magnitude = Mathf.Abs(relationship.CurrentSentiment);
            type = ResponseType.Fight;
            return;
        }
        velocity = Vector3.zero;
        magnitude = 0;
        type = ResponseType.Ignore;
    }

    public void ForceNewTarget(ITrackedObject target)
    {
        _entity.ControlAdapter.ClearAttackState();
        _attacker = target;
        // Maximum priority. The future timestamp suppresses perception for 8 s and GainFocus
        // resets for 9 s.
        Magnitude = 100f;
        _lastPerception = Time.time + 7f;
        _currentResponseType = ResponseType.Fight;
    }
}
