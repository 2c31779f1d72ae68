/*
 * Runs a creature's melee attack as a sphere overlap set at a local offset from the creature.
 * BeginConstantAttack clears the hit lists and starts a coroutine. Each frame that coroutine calls
 * AttackServer on the server or AttackClient elsewhere, until EndConstantAttack stops it and
 * reports whether anything was hit. Both paths record the entities they strike and the velocity
 * providers they push in lists that last across frames, so each target is affected at most once
 * per attack. On the server, player hitboxes get the configured entity effects through one reused
 * effect source.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using uLink;

public class MeleeCreatureAttackBehavior : NetworkEntityComponentBase, ICreatureAttackBehavior
{

    /// <summary>
    /// Offset in the creature's local space; it is rotated by the transform's rotation before use.
    /// </summary>
    public Vector3 AttackSpherePosition;
    public float AttackSphereRadius;
    public bool DoConstantAttack = true;
    public float HitVelocity = 10.0f;
    public float ImpactForceMultiplier = 1.0f;
    
    private Transform _transform;
    private readonly EntityEffectSourceData _effectSource;
    public AudioMixerGroup MixerChannel;
    private EntityStats _myStats;
    private bool _constantAttack;
    /// <summary>
    /// Entities already struck in the current attack. Both attack paths share it, and only
    /// BeginConstantAttack and NetworkStart clear it.
    /// </summary>
    private readonly List<EntityStats> _constantAttackStatsHit;
    private readonly List<IVelocityProvider> _constantAttackStatsVelocityHits;
    /// <summary>
    /// Local-space push, rotated and scaled by ImpactForceMultiplier. It is applied to velocity
    /// providers and also sets the effect direction.
    /// </summary>
    public Vector3 ImpactForceVector;
    private ICreatureAnimationInputs _creatureAnimationInputs;

    public MeleeCreatureAttackBehavior()
    {
        _effectSource = new EntityEffectSourceData();
        _constantAttackStatsHit = new List<EntityStats>();
        _constantAttackStatsVelocityHits = new List<IVelocityProvider>();
    }

    public List<IEntityEffect> EntityEffects { get; set; }

    public void Awake()
    {
        _transform = transform;
        _myStats = GetComponent<EntityStats>();
        _creatureAnimationInputs = gameObject.GetComponentByInterface<ICreatureAnimationInputs>();
    }

    public IEnumerator ConstantAttackRoutine()
    {
        // When DoConstantAttack is false the routine ends at once, but _constantAttack stays set
        // until EndConstantAttack.
        if (!DoConstantAttack)
            yield break;

        while (_constantAttack)
        {
            if (uLink.Network.isServer)
            {
                AttackServer(transform.position, Vector3.zero);
            }
            else
            {
                AttackClient(transform.position, Vector3.zero, true);
            }

            // Yielding null repeats the overlap once per frame until EndConstantAttack clears the
            // flag.
            yield return null;
        }
    }

    public void OnDead()
    {
        // Stops the attack coroutine and any other coroutine on this behaviour; _constantAttack
        // keeps its value.
        StopAllCoroutines();
    }

    protected override void NetworkStart()
    {
        _constantAttack = false;
        _constantAttackStatsHit.Clear();
        _constantAttackStatsVelocityHits.Clear();
    }

    public bool AttackServer(Vector3 target, Vector3 targetVelocity)
    {
        var anyHit = false;

        var spherePosition = _transform.position + _transform.rotation * AttackSpherePosition;
        var colliders = Physics.OverlapSphere(spherePosition, AttackSphereRadius);
        var impactForce = _transform.rotation * ImpactForceVector * ImpactForceMultiplier;

        var hits = _constantAttackStatsHit;

        for (var i = 0; i < colliders.Length; i++)
        {
            var ident = RefTrackedBehavior<HitboxIdentifier>.GetByTransform(colliders[i].transform);

            if (ident != null)
            {
                var stats = ident.Stats;
                // Skips the creature itself, entities already hit in this attack, and any entity
                // without a PlayerStatManager, so only players receive effects.
                if (stats != _myStats && !hits.Contains(stats) && stats.GetComponent<PlayerStatManager>() != null)
                {
                    hits.Add(stats);

                    var hitLocation = colliders[i].ClosestPointOnBounds(spherePosition);
                    // Points from the sphere centre to the nearest bounds point. ApplyEffects
                    // negates it so the effect normal faces back toward the attacker.
                    var normal = hitLocation - spherePosition;

	                var force = impactForce;
					// A zero impact vector falls back to the creature's forward direction, so
					// effects still get a velocity.
					if (force == Vector3.zero) force = _transform.forward;

					ApplyEffects(stats, hitLocation, normal, force, ident.Item);

                    anyHit = true;
                }
            }

            // Runs for every collider, whether or not it is a hitbox.
            var velocityProvider = colliders[i].gameObject.GetComponentByInterface<IVelocityProvider>();
            if (velocityProvider != null && !_constantAttackStatsVelocityHits.Contains(velocityProvider))
            {
                velocityProvider.ApplyForce(impactForce);
                _constantAttackStatsVelocityHits.Add(velocityProvider);
            }
        }

        // Counts hits from this call only; entities recorded earlier are skipped and not counted.
        return anyHit;
    }

    private void ApplyEffects(EntityStats stats, Vector3 location, Vector3 normal, Vector3 targetUnit, EHitboxItem hitbox)
    {
        // The same source object is overwritten on each call, and EntityEffects must be assigned
        // before any hit.
        _effectSource.EntitySource = gameObject;
        _effectSource.Location = location;
        _effectSource.Normal = -normal;
        _effectSource.HasLocation = true;
        // Example: with ImpactForceVector (0,0,2), multiplier 1 and HitVelocity 10, a creature
        // facing +Z gives a velocity of (0,0,20).
        _effectSource.Velocity = targetUnit*HitVelocity;
        _effectSource.Hitbox = hitbox;
        _effectSource.SourceDescriptionKey = Singleton<GameManager>.Instance.GetDescriptionKey(gameObject);
        for (var i = 0; i < EntityEffects.Count; i++)
            EntityEffects[i].Apply(stats, _effectSource, _effectSource.Hitbox, 1);
    }

    public void AttackClient(Vector3 target, Vector3 targetVelocity, bool doAnimation = true)
    {
        Vector3 spherePosition = _transform.position + _transform.rotation * AttackSpherePosition;
        var colliders = Physics.OverlapSphere(spherePosition, AttackSphereRadius);
        var impactForce = _transform.rotation * ImpactForceVector * ImpactForceMultiplier;
        for (var i = 0; i < colliders.Length; i++)
        {
            var hitBox = colliders[i].transform.GetComponent<HitboxIdentifier>();

            if (hitBox != null)
            {
                // Finds stats by walking up from the hitbox instead of using the tracked lookup,
                // and applies no player filter.
                var stats = hitBox.transform.GetComponentInAncestors<EntityStats>();
                if (_myStats != stats && !_constantAttackStatsHit.Contains(stats))
                {
                    _constantAttackStatsHit.Add(stats);

                    if (doAnimation)
                    {
                        // Fires once per newly touched entity, so several targets in one frame
                        // fire it several times.
                        _creatureAnimationInputs.SetTrigger("Attack");
                    }
                }
            }

            var velocityProvider = colliders[i].gameObject.GetComponentByInterface<IVelocityProvider>();
            if (velocityProvider != null && !_constantAttackStatsVelocityHits.Contains(velocityProvider))
            {
                velocityProvider.ApplyForce(impactForce);
                _constantAttackStatsVelocityHits.Add(velocityProvider);
            }
        }
    }

    public void BeginConstantAttack()
    {
        // Clearing both lists lets every target be hit and pushed again in the new attack.
        _constantAttackStatsVelocityHits.Clear();
        _constantAttackStatsHit.Clear();
        _constantAttack = true;
        StartCoroutine(ConstantAttackRoutine());
    }

    public void PreAttack(Vector3 target, Vector3 targetVelocity)
    {

    }

    public bool EndConstantAttack()
    {
        _constantAttack = false;
        // True when either path recorded any entity since BeginConstantAttack; the coroutine exits
        // on its next frame.
        return _constantAttackStatsHit.Count > 0;
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        var v = transform.rotation*AttackSpherePosition;
        Gizmos.DrawWireSphere(transform.position + v, AttackSphereRadius);
        Gizmos.DrawLine(transform.position + v, transform.position + v + (transform.rotation * ImpactForceVector * ImpactForceMultiplier));
    }
}
