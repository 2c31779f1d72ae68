/*
 * Tracks one threatening entity and decides to fight it, flee from it or drop it. Perception
 * events reach AIPerception_OnPerceiveEnemy, which runs at most once per second, scores the enemy
 * through GetResponseType and stores the attacker, response and magnitude. Think lowers the
 * magnitude by one per second and keeps sending attack or flee commands to the control adapter
 * while it stays positive. The magnitude is also the priority the entity uses to choose among root
 * intentions. ThreatDealtWith clears everything and stops the adapter; it runs on a kill, on
 * losing focus, when the attacker vanishes, and on an Ignore response.
 */
using System;
using System.Text;
using UnityEngine;
public class AIActionDealWithThreats : AIBaseAction, IIntentionDealWithThreats
{
    private const float _coolOffSpeed = 1f;

    /// <summary>
    /// The setter clamps to 0..100, so assigning 150 stores 100 and assigning -3 stores 0.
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
        // These subscriptions are undone in OnDestroy. AIEntity calls Initialize again on each
        // network instantiation and OnDestroy on each network destroy, so the two calls must stay
        // paired or the handlers would stack up.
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
        // With deltaTime 0.5 the magnitude drops by 0.5, so a fight forced to 100 fades out after
        // about 100 seconds unless perception refreshes it.
        Magnitude -= (deltaTime * _coolOffSpeed);
        Magnitude = Mathf.Max(Magnitude, 0f);

        // The cast with Unity's == treats a null reference, a destroyed component, and an attacker
        // that is not a MonoBehaviour all as gone. The Fast return makes the loop check again
        // soon.
        if (_attacker as MonoBehaviour == null || _attacker.GetGameObject() == null)
        {
            ThreatDealtWith();
            return EThinkSpeed.Fast;
        }

        // An attacker set through SetTargetExplicit has no response yet, so it is scored here as
        // if it had just been perceived. The one-second throttle in the handler can still skip it.
        if (_currentResponseType == ResponseType.NotYetCalculated)
        {
            if (_attacker != null && !_attacker.Equals(null))
            {
                AIPerception_OnPerceiveEnemy(_attacker);
            }

        }
        // Once the magnitude reaches 0, no command is sent, but the attacker stays stored until a
        // reset.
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
        // If nothing has been perceived in the last 2 seconds, a threat kept from earlier is
        // dropped when this intention wins focus.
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
        // Only the attacker changes here; the response type and magnitude stay as they were.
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
        _entity.ControlAdapter.Stop();
    }

    private void AIPerception_OnPerceiveEnemy(ITrackedObject obj)
    {
        // The one-second throttle is shared by all enemies, so a second enemy perceived within a
        // second of the first is ignored.
        if (!obj.GetGameObject() || Time.time - _lastPerception < 1f)
        {
            return;
        }
        _lastPerception = Time.time;
        ResponseType currentResponse;
        float mag;
        Vector3 velocity;
        GetResponseType(obj, _entity.transform.position, _entity.Stats, _perception, Magnitude, out mag, out currentResponse, out velocity);
        // An Ignore result leaves any current attacker and magnitude untouched.
        if (currentResponse == ResponseType.Flight || currentResponse == ResponseType.Fight)
        {
            _attacker = obj;
            _attackVelocity = velocity;
            Magnitude = mag;
            _currentResponseType = currentResponse;
            // Forces an immediate re-prioritisation and restarts the action loop only when the
            // loop is waiting at Normal speed.
            if (_entity.CurrentActionThinkSpeed == EThinkSpeed.Normal)
            {
                _entity.ForceThink();
            }
        }
    }

    private static void GetResponseType(ITrackedObject obj, Vector3 myPosition, EntityStats myStats, AIPerception perception, float currentMagnitude, out float magnitude, out ResponseType type, out Vector3 velocity)
    {
        // velocity is the unit vector from the attacker toward this entity. It is reset to zero
        // only in the Ignore case.
        var diff = myPosition - obj.GetCachedPosition();
        velocity = diff.normalized;
        var attackerStats = obj.GetGameObject().GetComponent<EntityStats>();
        var intimidation = attackerStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Intimidation).GetValue(true);
        var bravery = myStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Bravery).GetValue(true);
        if (bravery < intimidation)
        {
            // When fleeing, the magnitude is at least 10 and grows by 1 on each perception: a
            // current 3 gives 10, and a current 15 gives 16.
            magnitude = Mathf.Max(10f, currentMagnitude + 1f);
            type = ResponseType.Flight;
            return;
        }
        AIIRelationship relationship = perception.GetRelationship(obj);
        if (relationship != null && relationship.CurrentSentiment < 0f)
        {
            // Negative sentiment becomes the fight strength, so -40 gives 40; the Magnitude setter
            // later caps values above 100.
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
        // 100 is the highest priority the setter allows. Placing _lastPerception 7 s in the future
        // blocks the perception handler for 8 s and GainFocus resets for 9 s.
        Magnitude = 100f;
        _lastPerception = Time.time + 7f;
        _currentResponseType = ResponseType.Fight;
    }
}
