/*
 * Client-side ballistics: traces instant attacks locally and records hits on networked hitboxes as
 * hints, which WriteEventHints serializes and then empties. Projectiles come from the object pool
 * and are configured and launched for the owner. Proxy projectiles spawned for other players are
 * tracked by event hash, so the server's ExpPro RPC can make the matching one impact. The
 * hit-feedback RPCs forward to the crosshair indicator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class BallisticsManagerClient : BallisticsManagerBase {
    /// <summary>
    /// Filled by FireInstant; entries wait here until the next WriteEventHints.
    /// </summary>
    [HideInInspector]
    public List<BallisticsEventHintClient> EventHints = new List<BallisticsEventHintClient>();
    /// <summary>
    /// Keyed by the event hash sent along with the proxy, so ExpPro can find the proxy for a given
    /// shot.
    /// </summary>
    public Dictionary<int, IExpirableProjectile> _proxyProjectiles = new Dictionary<int, IExpirableProjectile>();

    public override void FireInstant(Vector3 origin, Quaternion direction, CharacterAttackInstantSettings castSettings, EntityReferenceCache cache, int eventIndex, ImpactDataContext impactDataContext) {
        RaycastHit hit;
        var targetDirection = direction * castSettings.Direction;
        if (!PhysicsHelpers.CastWorldFromSettingsWithCheatRadius(origin, targetDirection, castSettings.Distance, castSettings.RaycastSettings,
            out hit,
            PhysicsHelpers.HITBOX_MASK,
            PhysicsHelpers.PHYSICALSTATIC_ANDHITBOX_MASK)) {
            // A miss leaves the context exactly as the caller passed it in.
            return;
        }

        impactDataContext.HitInfo = new HitInfo(hit);
        impactDataContext.Velocity = targetDirection;
        impactDataContext.HitSomething = true;
        impactDataContext.HitboxIdentifier = hit.transform.GetComponent<HitboxIdentifier>();
        // hit.transform is the rigidbody's transform when the collider has one, so the collider
        // itself is checked as a fallback.
        if (impactDataContext.HitboxIdentifier == null && hit.transform != hit.collider.transform) {
            impactDataContext.HitboxIdentifier = hit.collider.GetComponent<HitboxIdentifier>();
        }
        impactDataContext.PopulateFromHit();

        // Only hits on networked hitboxes produce a hint. The impact offset is taken from the
        // view's position so the server can add it back to its own transform; a missing entity
        // manager sends time 0.
        if (impactDataContext.HitboxIdentifier != null) {
            HNetworkView view = impactDataContext.HitboxIdentifier.NetworkView;

            var entityManager = NetworkEntityManagerBase.GetByTransform(view.transform);
            EventHints.Add(new BallisticsEventHintClient {
                ViewId = view.viewID,
                Hitbox = impactDataContext.HitboxIdentifier.Item,
                TargetEntityTime = entityManager != null ? (int)entityManager.EntityTimeFluid : 0,
                EventIndex = eventIndex,
                ProjectionAge = 0,
                ImpactPositionEntityOffset = hit.point - view.transform.position,
            });
        }
    }

    public override void FireProjectile(Vector3 camPosition, Quaternion camDirection, CharacterAttackProjectileCastSettings projectileSettings, EntityReferenceCache refCache, EntityFluidEffectKey PrimaryType, EffectsContainer AttackEffects, float powerScale, int eventIndex,
        int eventHash, IInitializeProjectileCallback callback = null, ItemObject sourceItem = null) {
        // Pooled instances keep state from earlier use, so Reset comes before configuration and
        // the callback, and Launch comes last.
        var instanceTransform = Singleton<GameObjectPool>.Instance.GetPooledObject(projectileSettings.Projectile.OwnerPrefab);
        var instance = instanceTransform.GetComponent<SimpleProjectileManagerClient>();
        instance.Reset();
        instance.ImpactBehaviors = projectileSettings.Projectile.ImpactBehaviors;
        instance.Physics.ProjectileConfiguration = projectileSettings.Projectile;
        if (callback != null) {
            callback.InitializeProjectileClient(instance);
        }

        instance.Launch(camPosition, camDirection, (camDirection * Vector3.forward) * projectileSettings.LaunchVelocity * powerScale, refCache.gameObject, eventIndex);


        // Registers the projectile with the owner's entity manager when its prefab carries a
        // child-simulated component.
        var child = instanceTransform.GetComponent<IChildSimulatedEntity>();
        if (child != null) {
            refCache.EntityManager.ChildSimulatedEntities.Add(child);
        }
    }

    /// <summary>
    /// The count is written as a byte, so at most 255 entries are written and the count matches
    /// the number of entries that follow.
    /// </summary>
    public override void WriteEventHints(uLink.BitStream stream, int messageTime) {
        int count = Math.Min(EventHints.Count, 255);
        stream.WriteByte((byte)count);
        if (EventHints.Count > count) {
            Debug.LogWarning("Too many hints for frame " + EventHints.Count);
        }
        for (int i = 0; i < count; i++) {
            var hint = EventHints[i];
            stream.WriteHNetworkViewID(hint.ViewId);
            // Entity time is sent relative to the message time with a bias of 128: target 1000 at
            // message 1003 writes 125. Only differences from -128 to 127 survive the byte cast.
            stream.Write((byte)(hint.TargetEntityTime - messageTime + 128));
            // The hitbox goes in the low byte and the event index in the high byte: hitbox 3 with
            // event 2 packs to 3 + 512 = 515.
            ushort monkey = (ushort)((int)hint.Hitbox + (hint.EventIndex << 8));
            stream.WriteUInt16(monkey);
            stream.WriteByte(hint.ProjectionAge);
            stream.WriteUInt32(hint.ImpactPositionEntityOffset.PackVectorToUInt());
        }

        // Clears every hint, including any beyond the first 255.
        EventHints.Clear();
    }

    [RPC]
    public void HitDenied() {
        Singleton<CrosshairHitIndicator>.Instance.Denied();
    }

    [RPC]
    public void HitConfirm() {
        Singleton<CrosshairHitIndicator>.Instance.BodyHit();
    }

    [RPC]
    public void CritConfirm() {
        Singleton<CrosshairHitIndicator>.Instance.CriticalHit();
    }

    public void RegisterProxyProjectile(IExpirableProjectile manager, int eventHash) {
        _proxyProjectiles[eventHash] = manager;
    }

    public void ExpireProjectile(int eventHash) {
        _proxyProjectiles.Remove(eventHash);
    }

    /// <summary>
    /// Unknown hashes are ignored; the entry stays until ExpireProjectile removes it.
    /// </summary>
    [RPC]
    public void ExpPro(int eventHash) {
        IExpirableProjectile projectile;
        if (_proxyProjectiles.TryGetValue(eventHash, out projectile)) {
            projectile.ServerImpact();
        }
    }
}
