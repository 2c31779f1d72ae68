/*
 * Melee attack for an AI creature: AttackTarget checks a cooldown, a distance limit and a facing
 * cone, then applies a negative damage fluid effect to the target's EntityStats, knocks its motor
 * back and broadcasts an animation RPC that every peer runs through AtkAnm. Start must run first,
 * since it caches the animator, the creature's own tracked object and the effect source used by
 * each hit. Update counts the cooldown down on the server only.
 */
using System;
using uLink;
using UnityEngine;

/// <summary>
/// Melee version of the combat adapter. 
/// </summary>
public class AIControlAdapterCombatMelee : HurtMonoBehavior, IAIControlCombatAdapter
{
    /// <summary>
    /// Seconds until the next attack; it keeps falling below zero while idle, and any value at or
    /// below zero allows an attack.
    /// </summary>
    private float _nextAttack = 0.0f;
    public float DamageAmount = 70f;
    public float AttackSpeed;
    private EntityEffectSourceData _effectSourceData;
    private Animator _animator;
    private ITrackedObject _selfTrackedObject;
    public float KnockbackAmount = 10f;
    public float AttackRange = 1f;
    public float RestrictAngle = 45;
    
    public void Start()
    {
        _effectSourceData = new EntityEffectSourceData() { EntitySource = this.gameObject, SourceDescriptionKey = Singleton<GameManager>.Instance.GetDescriptionKey(this.gameObject) };
        _animator = GetComponentInChildren<Animator>();
        _selfTrackedObject = this.gameObject.GetComponentByInterface<ITrackedObject>();
    }
    
    public void AttackTarget(ITrackedObject target)
    {
        if (_nextAttack > 0.0f || !CanAttack(target))
            return;

        var distanceVector = target.GetCachedPosition() - _selfTrackedObject.GetCachedPosition();
        var distanceSqr = Vector3.SqrMagnitude(distanceVector);
        // Squared lengths avoid a square root: with AttackRange 1, a target 1.2 away gives 1.44 >
        // 1 and is skipped.
        if (distanceSqr > AttackRange * AttackRange)
            return;

        // The facing check compares both vectors projected onto the ground plane (x and z).
        var angle = Vector3.Angle(distanceVector.Flatten(), this.transform.forward.Flatten());
        if (angle > RestrictAngle)
            return;

        EntityStats entityStats = target.GetGameObject().GetComponent<EntityStats>();

        if (entityStats != null)
        {
            _effectSourceData.Velocity = (this.transform.position - target.GetCachedPosition()).normalized;
            new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage, EEntityEffectFluidModifierType.AddValueWithMods, -DamageAmount).Apply(entityStats, _effectSourceData);
            var motor = target.GetGameObject().GetComponentByInterface<CharacterMotorSimple>();
            // The Equals(null) test also rejects a destroyed Unity object that is still
            // referenced.
            if (motor != null && !motor.Equals(null))
            {
                motor.CurrentVelocity += ((target.GetCachedPosition() - this.transform.position).normalized * KnockbackAmount) + Vector3.up * 5;
            }
            // The cooldown starts only when a hit was applied, so a target without EntityStats
            // leaves _nextAttack unchanged.
            _nextAttack = AttackSpeed;
            UnreliableRPC("AtkAnm", uLink.RPCMode.All, new object[0]);
        }
    }

    public float Range
    {
        get
        {
            return AttackRange;
        }
    }

    public bool CanAttack(ITrackedObject target)
    {
        return _nextAttack <= 0.0f;
    }

    [uLink.RPC]
    public void AtkAnm()
    {
        if (!_animator)
            return;

        if (_animator.enabled)
        {
            _animator.SetTrigger("Attack");
        }
    }

    public void Update()
    {
        if (uLink.Network.isServer)
        {
            _nextAttack -= Time.deltaTime;
        }
    }


}
