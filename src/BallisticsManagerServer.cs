/*
 * Server-side ballistics: checks instant attacks against client hitbox hints and launches the
 * authoritative projectiles. FireInstant looks up the hint for the shooter's entity tick and event
 * index, then ProgressPhysicalWithHint casts against a rewound hitbox collider and against the
 * world and picks the result. GetColliderConfig supplies the rewound colliders, keeping one
 * instantiated copy per config object under this manager. The Notify and expiry methods send RPCs
 * named after the client manager's RPC methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class BallisticsManagerServer : BallisticsManagerBase {
    readonly Dictionary<GameObject, Collider> _colliderConfigs = new Dictionary<GameObject, Collider>();

    public override void FireInstant(Vector3 origin, Quaternion direction, CharacterAttackInstantSettings castSettings, EntityReferenceCache cache, int eventIndex, ImpactDataContext impactDataContext) {
        // The hint is found by this hash of tick and view id, plus the event index that the attack
        // configuration counts per frame.
        int entityTick = cache.EntityManager.EntityTime;
        HNetworkViewID id = cache.networkView.viewID;
        int hash = AntilagHintManager.CalculateHash(entityTick, id.Id, 0);

        EventHitboxHint hint = SingletonSlowUpdater<AntilagHintManager>.Instance.GetHint(hash, eventIndex);

        var targetDirection = direction * castSettings.Direction;
        RaycastHit hit;
        bool hitHint;
        if (ProgressPhysicalWithHint(hint, origin, targetDirection, castSettings.Distance, castSettings.RaycastSettings,  out hit, out hitHint)) {
            // If the hint's own cast could not confirm it, the hint is dropped and the owner gets
            // HitDenied, but a world hit still counts.
            if (hint != null && hitHint == false) {
                hint = null;
                NotifyHitDenied(cache.networkView.owner);
            }

            impactDataContext.HitInfo = new HitInfo(hit);
            if (hint != null) {
                // The point is rebuilt from the entity's server position plus the client's
                // recorded offset, reversing the offset taken on the client.
                impactDataContext.HitInfo.Point = hint.ServerTransform.position + hint.ImpactPositionEntityOffset;
                impactDataContext.HitInfo.Transform = hint.HitboxIdentifier != null ? hint.HitboxIdentifier.transform : hint.ServerTransform;
            }
                
            // The transform reported is the hint's server transform when a hint survived, else the
            // collider that was hit.
            impactDataContext.HitInfo.Transform = hint == null ? hit.collider.transform : hint.ServerTransform;
            impactDataContext.HitSomething = true;
            impactDataContext.HitHint = hitHint;
            impactDataContext.Velocity = targetDirection;
            impactDataContext.Hint = hint;
            impactDataContext.HitboxIdentifier = impactDataContext.HitInfo.Transform.GetComponent<HitboxIdentifier>();
            impactDataContext.PopulateFromHit();
        }
    }

    /// <summary>
    /// Both casts always run. The hint cast uses the hint's antilag pose, the hitbox manager's x
    /// scale and the collider copy, and writes its result into hint.ValidatedHit; its last argument
    /// is 0.5, or 10 when UseCurrentTimeForValidation is set. Returns true with hitHint saying
    /// which hit was chosen, and marks the hint Consumed whenever its hit is used.
    /// </summary>
    public bool ProgressPhysicalWithHint(EventHitboxHint hint, Vector3 origin, Vector3 direction, float distance, RaycastSettings castSettings, out RaycastHit hit, out bool hitHint) {
        hitHint =
            hint != null &&
            PhysicsHelpers.CastColliderFromSettings(
                hint.AntilagPosition,
                hint.AntilagRotation,
                hint.HitboxManager.transform.lossyScale.x,
                GetColliderConfig(hint.ServerHitboxConfig),
                origin,
                direction,
                distance,
                castSettings,
                out hint.ValidatedHit,
                !hint.HitboxManager.UseCurrentTimeForValidation ? 0.5f : 10);

        // Hitboxes join the world mask only when the cast settings ask for them.
        var mask = PhysicsHelpers.STATIC_PHYSICAL_MASK | (!castSettings.CastAgainstHitboxes ? 0 : PhysicsHelpers.HITBOX_MASK);
        bool hitPhysical =
            PhysicsHelpers.CastWorldFromSettings(
                origin,
                direction,
                distance,
                castSettings,
                out hit,
                mask
            );

        // This server setting accepts any present hint, even one whose own cast missed.
        if (Singleton<GameManager>.Instance.ServerConfig.GrantAllClientHints && hint != null) {
            hit = hint.ValidatedHit;
            hint.Consumed = true;
            hitHint = true;
            return true;
        }

        if (!hitPhysical && !hitHint) {
            hit = new RaycastHit();
            return false;
        }

        if (hitPhysical) {
            if (hitHint) {
                // When both hit, the nearer one wins and a tie goes to the hint. A world hit at 12
                // with a hint at 15 means something blocks the shot, so the world hit is kept and
                // the hint is left unconsumed.
                if (hit.distance < hint.ValidatedHit.distance) {
                    hitHint = false;
                    return true;
                }

                hit = hint.ValidatedHit;
                hint.Consumed = true;
                return true;
            }
        }

        if (hitPhysical) {
            hitHint = false;
            return true;
        }

        hit = hint.ValidatedHit;
        hint.Consumed = true;
        return true;
    }

    public override void FireProjectile(Vector3 camPosition, Quaternion camDirection, CharacterAttackProjectileCastSettings projectileSettings, EntityReferenceCache refCache, EntityFluidEffectKey PrimaryType, EffectsContainer attackEffects, float powerScale, int eventIndex, int eventHash, IInitializeProjectileCallback callback = null, ItemObject sourceItem = null) {
        // Same order as the client (pooled reset, configure, callback, launch), but using the
        // server prefab and also passing the effects and source item.
        GameObject instance = Singleton<GameObjectPool>.Instance.GetPooledObject(projectileSettings.Projectile.ServerPrefab);
        var manager = instance.GetComponent<SimpleProjectileManagerServer>();
        manager.Reset();
        manager.SetEffects(attackEffects);
        manager.ImpactBehaviors = projectileSettings.Projectile.ImpactBehaviors;
        manager.Physics.ProjectileConfiguration = projectileSettings.Projectile;
        Vector3 velocity = (camDirection * Vector3.forward) * projectileSettings.LaunchVelocity * powerScale;
        // Set when the projectile has a proxy prefab, which is also when other clients receive a
        // PrxPro proxy.
        manager.ExpireProxyProjectile = projectileSettings.Projectile.ProxyPrefab != null;
        manager.WhisbyEnabled = eventIndex == 0;
        manager.SourceItem = sourceItem;

        if (callback != null) {
            callback.InitializeProjectileServer(manager);
        }

        manager.Launch(camPosition, camDirection, velocity, refCache, eventIndex, eventHash);


        var child = instance.GetComponent<IChildSimulatedEntity>();
        if (child != null) {
            refCache.EntityManager.ChildSimulatedEntities.Add((IChildSimulatedEntity)manager);
        }
    }

    /// <summary>
    /// Each config object is instantiated once, parented here at the origin with identity rotation,
    /// since the hint cast supplies the antilag pose separately. A null object, or a copy without a
    /// Collider, returns null and is not cached.
    /// </summary>
    public Collider GetColliderConfig(GameObject obj) {
        if (obj == null) {
            return null;
        }

        Collider col;
        if (!_colliderConfigs.TryGetValue(obj, out col)) {
            var newObj = (GameObject)UnityEngine.Object.Instantiate(obj);
            newObj.transform.parent = this.transform;
            newObj.transform.position = Vector3.zero;
            newObj.transform.rotation = Quaternion.identity;

            col = newObj.GetComponent<Collider>();
            if (col == null) {
                Debug.Log("Collider config has no collider for object " + obj.name, obj);
                return null;
            }

            _colliderConfigs[obj] = col;
        }

        return col;
    }

    public void NotifyHitDenied(uLink.NetworkPlayer player) {
        UnreliableRPC("HitDenied", player);
    }

    public void NotifyHitConfirm(uLink.NetworkPlayer player) {
        UnreliableRPC("HitConfirm", player);
    }

    public void NotifyCritConfirm(uLink.NetworkPlayer player) {
        UnreliableRPC("CritConfirm", player);
    }

    public void ExpireProxyProjectile(int eventHash, HNetworkView source) {
        UnreliableRPCToViewSubscribed("ExpPro", source, eventHash);
    }
}
