/*
 * Per-character attack component that fires instant attacks and projectiles through the ballistics
 * singleton and holds recoil and effect state. Each shot takes its origin and aim from the player
 * camera and an event index from a counter that EndFrame resets. Instant attacks reuse one impact
 * context and run the configured impact behaviours on client or server. Projectile shots add
 * scatter and seeded random spread, and the server sends PrxPro so other clients spawn proxies.
 * Effects from two lists are merged into one pooled, ref-counted container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public class CharacterAttackConfiguration : HurtMonoBehavior {
    // Innate Data
    private EntityReferenceCache _refCache;
    [NonSerialized]
    public CharacterAttackInstantSettings InstantAttackSettings;

    [NonSerialized]
    private EffectsContainer _combinedAttackEffects;

    [NonSerialized]
    public readonly List<IEntityEffect> AttackEffects = new List<IEntityEffect>();
    [NonSerialized]
    public readonly List<IEntityEffect> StatBoundAttackEffects = new List<IEntityEffect>();

    [NonSerialized]
    public CharacterAttackProjectileCastSettings ProjectileSettings;

    // Configured Sound
    [NonSerialized] public ImpulseSoundConfig FireSound;

    // Configured Type
    [NonSerialized]
    public EntityFluidEffectKey PrimaryType;

    /// <summary>
    /// One context serves every FireInstant call and is reset at its start, so a returned context
    /// is only valid until the next instant attack.
    /// </summary>
    private readonly ImpactDataContext _impactContext = new ImpactDataContext();
    /// <summary>
    /// Counts attack events since the last EndFrame. Its value is the event index handed to the
    /// ballistics manager, and for projectiles it is also part of the hint hash.
    /// </summary>
    private int _frameEventCount = 0;
    public IInitializeProjectileCallback RegisteredProjectileCallback;

    /// <summary>
    /// x holds the recoil amount, y the horizontal drift and z the recoil index, as stored by
    /// SetRecoilData.
    /// </summary>
    [NonSerialized] public Vector3 RenderRecoilData;

    [NonSerialized] public Vector3 SimRecoilData;

    [NonSerialized] public Quaternion RecoilRotation;
    [NonSerialized] public float ProjectilePowerScale = 0;

    /// <summary>
    /// This first container is created directly and acquired once; later rebuilds take containers
    /// from the class instance pool.
    /// </summary>
    public void Awake() {
        _refCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(transform);
        _impactContext.CarrierEntity = _refCache.gameObject;
        _impactContext.SourceEntity = _refCache.gameObject;

        _combinedAttackEffects = new EffectsContainer();
        _combinedAttackEffects.Acquire();
    }

    public void OnNetInstantiate() {
        RecoilRotation = Quaternion.identity;
        RegisteredProjectileCallback = null;
    }

    public ImpactDataContext FireInstant(EquipEventData data) {
        _impactContext.Reset();

        // Without settings, the freshly reset context (HitSomething false) is returned.
        if (InstantAttackSettings == null) {
            Debug.LogError("No cast settings setup for weapon");
            return _impactContext;
        }

        Vector3 position;
        Quaternion direction;
        // ForceFirstPerson aims from the first-person fire pose and skips the camera-to-target
        // correction in GetTargetData.
        if (InstantAttackSettings.RaycastSettings.ForceFirstPerson) {
            var camData = _refCache.PlayerCamera.UpdateCamDataForPerspective(null);
            position = camData.FirePositionWorldSpace;
            direction = camData.FireRotationWorldSpace;
        }
        else {
            GetTargetData(out position, out direction);
        }
        
        _impactContext.SourceEntity = this.gameObject;
        _impactContext.SourceRefCache = _refCache;
        _impactContext.CarrierEntity = this.gameObject;

        _impactContext.SourceItem = data.Session.RootItem;
        if (_combinedAttackEffects != null)
        {
            _impactContext.EntityEffects = _combinedAttackEffects.Effects;
        }

        _impactContext.PrimaryEffectType = PrimaryType;
        // The post-increment gives this attack the current index and advances the counter, so
        // indices stay unique within a frame.
        Singleton<BallisticsManagerBase>.Instance.FireInstant(
            position,
            direction,
            InstantAttackSettings,
            _refCache,
            _frameEventCount++,
            _impactContext);

        var impact = _impactContext;
        if (impact.HitSomething) {
            // A hit on the shooter's own hitboxes (same Stats) is wiped, so the attack acts as a
            // miss and no behaviours run.
            if ( impact.HitboxIdentifier != null && impact.HitboxIdentifier.Stats == _refCache.Stats) {
                impact.Reset();
                return impact;
            }

            if (InstantAttackSettings.ImpactBehaviors != null)
            {
                var behaviors = InstantAttackSettings.ImpactBehaviors.Components;
                for (int i = 0; i < behaviors.Count; i++)
                {
                    var behavior = behaviors[i];
                    if (behavior == null) continue;

                    // The server version runs only for StandardTickServer; every other execution
                    // source takes the client version.
                    if (data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
                    {
                        behavior.ImpactClient(impact);
                    }
                    else
                    {
                        behavior.ImpactServer(impact);
                    }
                }
            }
        }


        return impact;
    }

    public void FireProjectile(EquipEventData data, int count = 1, IInitializeProjectileCallback callback = null) {
        Vector3 position;
        Quaternion direction;
        GetTargetData(out position, out direction);
        
        // Pass in the work for driving this attack into the projectile

        var inaccuracy = data.Session.RewindState.Inaccuracy;
        var hash = 0;
        var viewId = _refCache.networkView.viewID.Id;
        var tickId = _refCache.EntityManager.EntityTime;

        var fullset = Singleton<BallisticsManagerBase>.Instance.GetScatterPattern(ProjectileSettings.ScatterPattern, count);
        for (var i = 0; i < fullset.Count; i++) {
            // The seeds depend only on tick and event index, so the same tick and index always
            // read the same two random bytes.
            var tickEvent = (tickId + _frameEventCount);
            // Each byte maps to -1..1 and is scaled by the rewind inaccuracy in degrees: byte 0
            // gives -inaccuracy and 255 gives +inaccuracy.
            float xr = (Singleton<RuntimeAssetManager>.Instance.GetRandomByte(tickEvent * 3 + 27) / 255f);
            float yr = (Singleton<RuntimeAssetManager>.Instance.GetRandomByte(tickEvent * 6 + 148) / 255f);

            var scatter = fullset[i];
            Quaternion dir;
            // There are three aim rules. A pattern with a spread constant adds scaled pattern
            // offsets plus random jitter. A pattern without one scales the offsets by inaccuracy
            // and adds no jitter. Single, or one projectile, uses jitter only. Example: a
            // HorizontalFan of 3 with constant 10 yaws -5, 0 and 5 degrees before jitter.
            if (ProjectileSettings.ScatterPattern != EProjectileScatterPattern.Single && count != 1) {
                if (ProjectileSettings.ScatterSpreadConstant > 0 && count > 1)
                {
                    dir = direction * ProjectileSettings.GetDirectionEuler() * Quaternion.Euler(scatter.x * ProjectileSettings.ScatterSpreadConstant, scatter.y * ProjectileSettings.ScatterSpreadConstant, 0) * Quaternion.Euler(((xr * 2) - 1) * inaccuracy, ((yr * 2) - 1) * inaccuracy, 0);
                }
                else {
                    dir = direction * ProjectileSettings.GetDirectionEuler() * Quaternion.Euler(scatter.x * inaccuracy, scatter.y * inaccuracy, 0);
                }
            }
            else {
                dir = direction * ProjectileSettings.GetDirectionEuler() * Quaternion.Euler(((xr * 2) - 1) * inaccuracy, ((yr * 2) - 1) *inaccuracy, 0);
            }


            hash = AntilagHintManager.CalculateHash(tickId - 1, viewId, _frameEventCount); //-1 so the hint exists double time, becomes a risk reward thing
            // Pellets further from the centre fly weaker: power 1 with a fan offset of 0.5 gives 1
            // - 0.5 × 0.3 = 0.85.
            var fireScale = (ProjectilePowerScale - (Mathf.Abs(scatter.x) + Mathf.Abs(scatter.y)) * 0.3f);

            // The hash above and this event index use the same counter value, which advances once
            // per pellet.
            Singleton<BallisticsManagerBase>.Instance.FireProjectile(position, dir, ProjectileSettings, _refCache, PrimaryType, _combinedAttackEffects, fireScale, _frameEventCount++, hash, callback, data.Session.RootItem);
            // Only the server sends proxies, and only to clients other than the owner.
            if (ProjectileSettings.Projectile.ProxyPrefab != null && uLink.Network.isServer) {
                var velocity = (dir * Vector3.forward * ProjectileSettings.LaunchVelocity * ProjectilePowerScale);
                RPC("PrxPro", uLink.RPCMode.AllExceptOwner, hash, position, velocity);
            }
        }
    }

    /// <summary>
    /// Runs on the receiving clients and does nothing until projectile settings are configured.
    /// </summary>
    [RPC]
    public void PrxPro(int eventHash, Vector3 launchPosition, Vector3 velocity) {
        if (ProjectileSettings == null) return;
        GameObject instance = Singleton<GameObjectPool>.Instance.GetPooledObject(ProjectileSettings.Projectile.ProxyPrefab);
        var manager = instance.GetComponent<SimpleProjectileManagerProxy>();
        manager.Reset();
        manager.Physics.ProjectileConfiguration = ProjectileSettings.Projectile;
        if (RegisteredProjectileCallback != null) {
            RegisteredProjectileCallback.InitializeProjectileProxy(manager);
        }
        // The rotation is taken from the velocity. Registering the proxy by hash lets the server's
        // ExpPro call find it later.
        manager.Launch(launchPosition, Quaternion.LookRotation(velocity.normalized), velocity, _refCache.EntityManager , eventHash, _refCache.EntityManager.GetRenderOffsetTime());

        Singleton<BallisticsManagerBase>.Instance.Client().RegisterProxyProjectile(manager, eventHash);
    }

    /// <summary>
    /// In first person the fire pose is used as is. In third person a camera ray finds an aim
    /// point, or a point 200 units ahead if nothing is hit within 9999. A line from the
    /// first-person fire position to that point is then tested against static geometry, stopping
    /// 0.5 short. If that line is blocked, the shot starts at the first-person position aimed at
    /// the point; otherwise the camera's own pose is used.
    /// </summary>
    public void GetTargetData(out Vector3 position, out Quaternion direction) {
        if (_refCache.PlayerCamera.SimData.IsFPS) {
            position = _refCache.PlayerCamera.SimData.FirePositionWorldSpace;
            direction = _refCache.PlayerCamera.SimData.FireRotationWorldSpace;
            return;
        }

        Vector3 staticCamPosition = _refCache.PlayerCamera.SimData.FirePositionWorldSpace;
        Quaternion staticCamRotation = _refCache.PlayerCamera.SimData.FireRotationWorldSpace;

        var camData = _refCache.PlayerCamera.UpdateCamDataForPerspective(null);
        Vector3 firstPersonCamPosition = camData.FirePositionWorldSpace;
        RaycastHit hit;
        if (!Physics.Raycast(staticCamPosition, staticCamRotation * Vector3.forward, out hit, 9999, PhysicsHelpers.PHYSICAL_MASK)) {
            hit.point = staticCamPosition + (staticCamRotation * Vector3.forward * 200.0f); // If we aren't hitting anything, just look down our cam ray
        }
        var target = hit.point - firstPersonCamPosition;
        var targetDistance = target.magnitude;
        target = target/targetDistance;
        if (Physics.Raycast(firstPersonCamPosition, target, out hit, targetDistance-0.5f, PhysicsHelpers.STATIC_PHYSICAL_MASK)) {
            position = firstPersonCamPosition ;
            direction = Quaternion.LookRotation(target);
        }
        else {
            position = staticCamPosition;
            direction = staticCamRotation;
        }
    }

    /// <summary>
    /// Resets the event counter, so event indices and projectile hashes start from 0 again in the
    /// next frame.
    /// </summary>
    public void EndFrame()
    {
        _frameEventCount = 0;
    }

    /// <summary>
    /// forRender chooses which vector receives the values; render and simulation recoil are kept
    /// apart so CalculateRecoil can read either.
    /// </summary>
    public void SetRecoilData(float recoilAmount, float horizontalDrift, float recoilIndex, bool forRender = false) {
        if (forRender) {
            RenderRecoilData.x = recoilAmount;
            RenderRecoilData.y = horizontalDrift;
            RenderRecoilData.z = recoilIndex;
        }
        else {
            SimRecoilData.x = recoilAmount;
            SimRecoilData.y = horizontalDrift;
            SimRecoilData.z = recoilIndex;
        }
    }

    public void CalculateRecoil(bool isRender, out Quaternion bulletAimRotation, out Quaternion gunRotation) {
        // With no projectile settings or no recoil profile, both rotations are identity.
        if (ProjectileSettings == null || ProjectileSettings.RecoilProfile == null) {
            bulletAimRotation = gunRotation = Quaternion.identity;
            return;
        }

        if (!isRender) {
            ProjectileSettings.RecoilProfile.CalculateRecoilSprung(SimRecoilData, out bulletAimRotation, out gunRotation);
        }
        else {
            ProjectileSettings.RecoilProfile.CalculateRecoilSprung(RenderRecoilData, out bulletAimRotation, out gunRotation);
        }
    }

    /// <summary>
    /// Returns the recoil index last stored for rendering.
    /// </summary>
    public float GetInaccuracy() {
        return RenderRecoilData.z;
    }

    public void WarmProjectile(EquipEventData data) {
        if (FireSound == null) {
            return;
        }
        // The entity-time difference is scaled by 0.05, so a difference of 4 schedules the sound
        // with a delay of 0.2.
        var delay =  (data.EntityTimeFluid - _refCache.EntityManager.EntityTimeFluid) * 0.05f;
        Singleton<AudioManager>.Instance.PlayScheduledWithSoundGroup(FireSound, _refCache.PlayerCamera != null ? _refCache.PlayerCamera.SimData.CamPivotWorldSpace : transform.position, (float)delay, this, _refCache.EntityManager.IsMine);
    }

    /// <summary>
    /// Rebuilds the combined container from both lists. Each effect is acquired before it is added,
    /// to balance the release EffectsContainer performs on every entry when its count runs out; the
    /// lists keep their own entries.
    /// </summary>
    public void ReCombineEffects()
    {
        RenewEffectContainer();

        for (var i = 0; i < AttackEffects.Count; ++i)
        {
            var effect = AttackEffects[i];
            effect.Acquire();
        }
        _combinedAttackEffects.Effects.AddRange(AttackEffects);

        for (var i = 0; i < StatBoundAttackEffects.Count; ++i)
        {
            var effect = StatBoundAttackEffects[i];
            effect.Acquire();
        }
        _combinedAttackEffects.Effects.AddRange(StatBoundAttackEffects);
    }

    /// <summary>
    /// The old container goes back to the class instance pool before a fresh one is taken, so the
    /// combined list starts empty.
    /// </summary>
    void RenewEffectContainer() 
    {
        if (_combinedAttackEffects != null)
        {
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(_combinedAttackEffects);
            _combinedAttackEffects = null;
        }

        _combinedAttackEffects = Singleton<ClassInstancePool>.Instance.GetNewInstance<EffectsContainer>();
    }

    /// <summary>
    /// Leaves an empty container and empty lists; ReCombineEffects rebuilds the container once the
    /// lists are refilled.
    /// </summary>
    public void ClearEffects() 
    {
        RenewEffectContainer();
        AttackEffects.Clear();
        StatBoundAttackEffects.Clear();
    }
}
