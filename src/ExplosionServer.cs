/*
 * Runs a server-side explosion as a coroutine spread over several frames. Explode starts Scan,
 * which pushes nearby rigidbodies and then marches sphere casts out from the centre, first toward
 * nearby colliders and then, unless a simple scan is set, along a precomputed set of sphere
 * directions. Each hit is routed by layer to entity damage, a bounce or structure damage, scaled
 * by a falloff curve over the distance travelled and dampened by earlier structure impacts. The
 * per-explosion sets are shared by every march, and a static cast budget limits the casts run each
 * frame. SetData must run before Explode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;


public class ExplosionServer : HurtMonoBehavior, IExplosion
{
    /// <summary>
    /// Used both as the wait after a scan ends and as the divisor of the radius sent in the
    /// ExplodeScaled RPC.
    /// </summary>
    private const float ExplosionDestroyWaitTime = 10f;
    private const float MinimumDamageAmount = 0.0001f;
    /// <summary>
    /// Once the frame's count exceeds this, each further cast first waits one frame.
    /// </summary>
    private const int RaycastBudget = 10;
    /// <summary>
    /// Each march stops after this many cast hits, whatever distance remains.
    /// </summary>
    private const int MaximumMarchLength = 4;

    public int LongRows = 20;
    public int LatRows = 20;
    public float Radius = 0.3f;

    /// <summary>
    /// Static, so the budget is shared by all explosions; Explode and every instance's LateUpdate
    /// reset it.
    /// </summary>
    private static int _currentFrameRaycastCount;

    private List<Transform> _explicitCastTransforms;
    private Coroutine _scanCoroutine;
    private ExplosionConfiguration _configuration;
    private EntityEffectFluid _entityDamageEffect;
    private EntityEffectFluid _structureDamageEffect;
    private EntityEffectFluid _miningDamageEffect;
    private EntityEffectFluid _heatEffect;
    private readonly WaitForSeconds _heatEffectTimer = new WaitForSeconds(8f);
    private EntityEffectSourceData _sourceData;

    /// <summary>
    /// Attachments already removed by this explosion, so each one is updated only once.
    /// </summary>
    private readonly HashSet<AttachmentData> _destroyedDatas;
    /// <summary>
    /// Colliders of entities brought to zero health; later rays pass through them.
    /// </summary>
    private readonly HashSet<Collider> _destroyedMachines;
    /// <summary>
    /// Entities already damaged by this explosion or added through AddIgnoredEntity; they take no
    /// further ray or proximity damage.
    /// </summary>
    private readonly HashSet<EntityStats> _ignoredEntityStats;
    /// <summary>
    /// Structure managers put into batch mode during the scan; Scan ends batch mode on each of
    /// them.
    /// </summary>
    private readonly HashSet<StructureManager> _batchedStructureManagers;
    private readonly HashSet<Rigidbody> _explodedRigidbodies;
    private WaitForSeconds _explosionDestroyWaiter;
    private Collider[] _colliderCache;
    public bool IsExploding;
    /// <summary>
    /// Unit directions from GenerateUnitSphere, filled once in Awake and reused by every full scan.
    /// </summary>
    private List<Vector3> _vertCollection;

    private ExplosionServer()
    {
        _destroyedMachines = new HashSet<Collider>();
        _batchedStructureManagers = new HashSet<StructureManager>();
        _ignoredEntityStats = new HashSet<EntityStats>();
        _explicitCastTransforms = new List<Transform>();
        _destroyedDatas = new HashSet<AttachmentData>();
        _explodedRigidbodies = new HashSet<Rigidbody>();
        _colliderCache = new Collider[100];
        _explosionDestroyWaiter = new WaitForSeconds(ExplosionDestroyWaitTime);
    }

    private void Awake()
    {
        _heatEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 900, 0, false, true, true, float.MinValue, float.MaxValue);

        _vertCollection = new List<Vector3>();

        // Built from LongRows and LatRows as they are at Awake; changing those fields later does
        // not rebuild the directions.
        var sphere = GenerateUnitSphere(LongRows, LatRows);
        while (sphere.MoveNext())
        {
            _vertCollection.Add(sphere.Current);
        }

        this._sourceData = new EntityEffectSourceData
        {
            HasLocation = true,
            Location = this.transform.position,
            SourceDescriptionKey = "EntityStats/Sources/Explosives",
            Hitbox = EHitboxItem.None
        };
    }

    public void OnNetInstantiate()
    {
        // Clears the per-explosion state so nothing from an earlier instantiation carries over;
        // this includes ignored entities, so AddIgnoredEntity has to be called after this.
        _destroyedMachines.Clear();
        _batchedStructureManagers.Clear();
        _ignoredEntityStats.Clear();
        _explicitCastTransforms.Clear();
        _explodedRigidbodies.Clear();
        _destroyedDatas.Clear();
    }

    public void SetData(ExplosionConfiguration configuration)
    {
        // Explode reads _configuration, so this must come first; it also clears the entity source,
        // so SetEntitySource must come after it.
        _configuration = configuration;
        _entityDamageEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.DamageExplosive, EEntityEffectFluidModifierType.AddValueWithMods, _configuration.EntityDamage, 0, false, true, true, float.MinValue, float.MaxValue);
        _structureDamageEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.DamageExplosiveStructure, EEntityEffectFluidModifierType.AddValueWithMods, _configuration.StructureDamage, 0, false, true, true, float.MinValue, float.MaxValue);
        _miningDamageEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.MinePower, EEntityEffectFluidModifierType.AddValueWithMods, _configuration.MiningDamage, 0, false, true, true, float.MinValue, float.MaxValue);
        _sourceData.EntitySource = null;
        _sourceData.ForceAutoCollect = false;
    }

    public void SetEntitySource(GameObject entitySource)
    {
        _sourceData.EntitySource = entitySource;
        // Auto collection is forced only when there is a source object and the configuration asks
        // for it.
        _sourceData.ForceAutoCollect = entitySource != null && _configuration.AutoMiningCollection;
    }

    public void Explode()
    {
        // A second call while a scan is running is logged and rejected.
        if (this.IsExploding)
        {
            Debug.LogError("Already scanning!");
            return;
        }

        if (_scanCoroutine != null)
        {
            StopCoroutine(_scanCoroutine);
        }

        if (_configuration.LeaveNoBuildZone)
        {
            // A failure to spawn the no-build zone is logged and does not stop the explosion.
            try
            {
                NoBuildZoneSphere noBuildZonePrefab = Singleton<RuntimeAssetManager>.Instance.RefList.NoBuildZonePrefab;
                var noBuildZoneGameObject = Singleton<HNetworkManager>.Instance.NetInstantiate(noBuildZonePrefab.GetComponent<NetworkInstantiateConfig>(), transform.position, Quaternion.identity, GameManager.GetSceneTime(), 65535);
                var noBuildZoneSphere = noBuildZoneGameObject.GetComponent<NoBuildZoneSphere>();
                if (noBuildZoneSphere != null)
                {
                    noBuildZoneSphere.SetRadius(_configuration.ExplosionRadius);
                    noBuildZoneSphere.DelayedDestroy(_configuration.NoBuildTimer);
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogError(string.Format("Error instantiating no build zone\n{0}", exception));
            }
        }

        IsExploding = true;
        // Resets the shared budget so the first casts of this explosion run without waiting.
        _currentFrameRaycastCount = 0;
        _sourceData.Location = transform.position;
        _scanCoroutine = StartCoroutine(Scan());
        // DestroyMe is scheduled 20 seconds out, however long the scan takes.
        Invoke(nameof(DestroyMe), 20f);
    }

    private IEnumerator Scan()
    {
        // Sends radius / ExplosionDestroyWaitTime to the other peers, so a radius of 50 is sent as
        // 5.
        RPC("ExplodeScaled", uLink.RPCMode.Others, _configuration.ExplosionRadius / ExplosionDestroyWaitTime);
        var count = Physics.OverlapSphereNonAlloc(transform.position, _configuration.ExplosionRadius, _colliderCache, LayerMaskManager.Rigidbodies);
        for (var i = 0; i < count; i++)
        {
            var rb = _colliderCache[i].attachedRigidbody;
            // Each rigidbody gets one impulse, even when several of its colliders are in range; a
            // march is then cast toward the collider, aimed one unit above its pivot.
            if (rb != null && !_explodedRigidbodies.Contains(rb))
            {
                var position = transform.position;
                rb.AddExplosionForce(_configuration.ExplosionRigidBodyForce,position,_configuration.ExplosionRadius*2,2,ForceMode.Impulse);
                _explodedRigidbodies.Add(rb);
                var target = _colliderCache[i].transform.position + Vector3.up;
                var direction = (target - position).normalized;
                var march = MarchRaycast(transform.position, direction, _configuration.ExplosionRadius);
                while (march.MoveNext())
                {
                    yield return march.Current;
                }
            }
        }

        // Waits one frame between the rigidbody pass and the damage passes.
        yield return null;

        var origin = transform.position;
        // Casts the same kind of march toward every collider found in range on this mask.
        count = Physics.OverlapSphereNonAlloc(transform.position, _configuration.ExplosionRadius, _colliderCache, 32768);
        for (var i = 0; i < count; i++)
        {
            var target = _colliderCache[i].transform.position + Vector3.up;
            var direction = (target - origin).normalized;
            var march = MarchRaycast(origin, direction, _configuration.ExplosionRadius);
            while (march.MoveNext())
            {
                yield return march.Current;
            }
        }

        // A full scan adds one march along each precomputed sphere direction.
        if (!_configuration.UseSimpleScan)
        {
            foreach (var direction in _vertCollection)
            {
                var march = MarchRaycast(origin, direction, _configuration.ExplosionRadius);
                while (march.MoveNext())
                {
                    yield return march.Current;
                }
            }
        }

        // Tracked creatures and traps in range that no ray has damaged take damage as if hit at
        // zero distance with no impacts, which is DamageFalloff evaluated at 0.
        var otherTrackedEntities = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(this.transform.position, this._configuration.ExplosionRadius);
        for (int j = 0; j < otherTrackedEntities.Count; j++)
        {
            var entityTracker = otherTrackedEntities[j];
            var entityStats = entityTracker.ReferenceCache.Stats;
            if (this._ignoredEntityStats.Contains(entityStats))
            {
                continue;
            }

            var tags = entityTracker.GetTags();
            if (tags != null)
            {
                if (tags.Contains(ETrackedObject.Creature) || tags.Contains(ETrackedObject.Trap))
                {
                    float damageAmount = GetNormalizedDamageAmount(0, 0f);
                    if (damageAmount < MinimumDamageAmount)
                    {
                        continue;
                    }
                    _entityDamageEffect.Apply(entityStats, _sourceData, EHitboxItem.None, -damageAmount);
                }
            }
        }

        // Batch mode ends once all casts are done; managers destroyed or disabled in the meantime
        // are skipped.
        IsExploding = false;
        var structureEnum = _batchedStructureManagers.GetEnumerator();
        while (structureEnum.MoveNext())
        {
            var batchedStructureManager = structureEnum.Current;
            if (batchedStructureManager != null && batchedStructureManager.isActiveAndEnabled)
            {
                batchedStructureManager.EndBatchMode(true);
            }
        }

        // Keeps the coroutine alive for the wait before clearing its handle.
        yield return _explosionDestroyWaiter;
        _scanCoroutine = null;
    }

    public void DestroyMe()
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    private IEnumerator MarchRaycast(Vector3 origin, Vector3 direction, float totalDistance)
    {
        var layerMask = LayerMaskManager.Explosions;
        var hitCount = 0;
        var castLimit = 0;
        var currentDistance = totalDistance;
        var distanceTravelled = 0f;
        // Starting Radius behind the origin lets the first sphere cast reach things that overlap
        // the centre.
        var castOrigin = origin - direction * Radius;
        // With a radius of 10 and a first hit at 4, ProcessHit gets 0.4 and the next cast starts
        // from the hit position with 6 left; the loop also ends after MaximumMarchLength hits.
        while (currentDistance > 0 && castLimit < MaximumMarchLength)
        {
            // Waits one frame at most and then casts anyway, so a busy frame delays a cast but
            // never skips it.
            if (_currentFrameRaycastCount > RaycastBudget)
            {
                yield return null;
            }
            _currentFrameRaycastCount++;
            if (Physics.SphereCast(castOrigin, Radius, direction, out RaycastHit raycastHit, currentDistance, layerMask, QueryTriggerInteraction.Collide))
            {
                var newOrigin = castOrigin + direction * raycastHit.distance;
                Debug.DrawLine(castOrigin, newOrigin, Color.yellow, 30);
                distanceTravelled += raycastHit.distance;
                castLimit++;
                // A false result ends the march, and skipFrame makes it wait a frame first;
                // skipFrame is set after an entity-stats hit or a structure collider change.
                if (!ProcessHit(raycastHit, ref hitCount, ref direction, distanceTravelled / totalDistance, out var skipFrame))
                {
                    if (skipFrame)
                    {
                        yield return null;
                    }
                    yield break;
                }
                if (skipFrame)
                {
                    yield return null;
                }
                castOrigin = newOrigin;
                currentDistance -= raycastHit.distance;
            }
            else
            {
                // A miss ends the march.
                Debug.DrawLine(castOrigin, castOrigin + direction * currentDistance, Color.grey, 30);
                break;
            }
        }
    }

    private IEnumerator RemoveHeatEffect(EntityStats stats)
    {
        // Heat is removed 8 seconds after it is applied, with one coroutine for each entity hit.
        yield return _heatEffectTimer;
        _heatEffect.Remove(stats, EHitboxItem.None);
    }

    private bool ProcessHit(RaycastHit raycastHit, ref int impactCount, ref Vector3 direction, float normalisedTotalDistance, out bool skipFrame)
    {
        skipFrame = false;

        // Colliders of entities already killed are passed through without changing direction.
        if (_destroyedMachines.Contains(raycastHit.collider))
        {
            return true;
        }

        // Layers 0, 15, 16 and 29 go to entity stats, layers 21 and 27 bounce the ray, and layer
        // 22 goes to structures; any other layer is logged and ends the march.
        switch (raycastHit.transform.gameObject.layer)
        {
            case 0: // Default
            case 15:
            case 16:
            case 29:
            {
                skipFrame = true;
                return ProcessHitStats(raycastHit, impactCount, ref direction, normalisedTotalDistance);
            }
            case 21:
            case 27:
            {
                direction = Vector3.Reflect(direction, raycastHit.normal);
                return true;
            }
            case 22:
            {
                return ProcessHitStructure(raycastHit, ref impactCount, ref direction, normalisedTotalDistance, ref skipFrame);
            }
        }

        Debug.LogError("Unknown hit on ExplosionServer? Layer was " + raycastHit.transform.gameObject.layer);
        return false;
    }

    private bool ProcessHitStats(RaycastHit raycastHit, int hitCount, ref Vector3 direction, float normalisedTotalDistance)
    {
        // Looks for EntityStats on the hit transform, then on its parent, then on any ancestor of
        // the collider; if none is found, the ray stops.
        EntityStats entityStats = RefTrackedBehavior<EntityStats>.GetByTransform(raycastHit.transform);
        if (entityStats == null && raycastHit.transform.parent != null)
        {
            entityStats = RefTrackedBehavior<EntityStats>.GetByTransform(raycastHit.transform.parent);
        }
        if (entityStats == null)
        {
            entityStats = raycastHit.collider.GetComponentInParent<EntityStats>();
        }
        if (entityStats == null)
        {
            return false;
        }
        if (_ignoredEntityStats.Contains(entityStats))
        {
            return false;
        }
        // hitCount is passed by value, so hitting an entity never raises the impact count for
        // later hits on the same ray.
        float damageAmount = GetNormalizedDamageAmount(hitCount, normalisedTotalDistance);
        if (damageAmount < MinimumDamageAmount)
        {
            return false;
        }

        EntityReferenceCache referenceCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(entityStats.transform);
        if (_configuration.AddHeatEffect)
        {
            // Heat strength uses the raw falloff value, not dampened by impacts.
            _heatEffect.Apply(entityStats, EHitboxItem.None, _configuration.DamageFalloff.Evaluate(normalisedTotalDistance));
            StartCoroutine(RemoveHeatEffect(entityStats));
        }
        // A reference cache with a Motor marks a player, whose damage is scaled by
        // PlayerDamageScaling.
        var isPlayer = referenceCache != null && referenceCache.Motor != null;
        float damageValue = _entityDamageEffect.Apply(entityStats, _sourceData, EHitboxItem.None, -damageAmount * (!isPlayer ? 1 : _configuration.PlayerDamageScaling));
        float miningValue = _miningDamageEffect.Apply(entityStats, _sourceData, EHitboxItem.None, damageAmount);
        // Only entities whose damage or mining actually changed are ignored afterwards; an entity
        // on which both apply zero can still be hit by other rays.
        if (Mathf.Abs(damageValue) > 0 || Mathf.Abs(miningValue) > 0)
        {
            _ignoredEntityStats.Add(entityStats);
        }

        // Structure damage is applied to every entity hit here, at the amount before player
        // scaling.
        _structureDamageEffect.Apply(entityStats, _sourceData, EHitboxItem.None, -damageAmount);
        IEntityFluidEffect fluidEffect = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health);
        if (fluidEffect != null)
        {
            // The ray goes on only through an entity that is now at zero health or less; otherwise
            // it stops at the entity.
            float health = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).GetValue(true);
            if (health <= 0)
            {
                _destroyedMachines.Add(raycastHit.collider);
                return true;
            }
        }

        return false;
    }

    private bool ProcessHitStructure(RaycastHit raycastHit, ref int impactCount, ref Vector3 direction, float normalisedTotalDistance, ref bool skipFrame)
    {
        // With no structure damage configured, structures only reflect the ray.
        if (_configuration.StructureDamage <= 0f)
        {
            direction = Vector3.Reflect(direction, raycastHit.normal);
            return true;
        }
        AttachmentData attachment = StructureManager.GetAttachment(new HitInfo(raycastHit));
        if (attachment == null)
        {
            return false;
        }
        var structureManager = (StructureManagerServer)attachment.Structure;
        // An attachment already at zero health is removed once, and the ray then carries on
        // through it.
        if (attachment.Properties.Health <= 0)
        {
            if (!_destroyedDatas.Contains(attachment))
            {
                if (structureManager.UpdateAttachmentServer(attachment))
                {
                    _destroyedDatas.Add(attachment);
                    structureManager.ForceColliderUpdate();
                    skipFrame = true;
                }
                else
                {
                    Debug.LogError("This should be impossible");
                }
            }
            return true;
        }

        // HashSet.Add returns true only the first time, so each manager enters batch mode once per
        // explosion.
        if (_batchedStructureManagers.Add(attachment.Structure))
        {
            structureManager.BeginBatchMode(true);
        }
        // For example, with falloff 0.8, dampen 0.5, one prior impact and 100 structure damage,
        // structureDamage = 0.8*0.5*100 = 40.
        float structureDamage = GetNormalizedDamageAmount(impactCount, normalisedTotalDistance) * _configuration.StructureDamage;
        attachment.DoDamage(structureDamage, 1f);
        if (structureManager.UpdateAttachmentServer(attachment))
        {
            _destroyedDatas.Add(attachment);
            structureManager.ForceColliderUpdate();
            skipFrame = true;
        }
        // Each structure struck raises impactCount, which dampens the later hits on this ray.
        impactCount++;
        // A surviving piece reflects the ray; a destroyed piece lets it go on straight.
        if (attachment.Properties.Health > 0)
        {
            direction = Vector3.Reflect(direction, raycastHit.normal);
        }
        return true;
    }

    /// <summary>
    /// With a falloff of 0.6 at this distance, a dampen value of 0.5 and two impacts, the amount is
    /// 0.6 * 0.5 * 0.5 = 0.15.
    /// </summary>
    private float GetNormalizedDamageAmount(int hitCount, float normalisedTotalDistance)
    {
        float amount = _configuration.DamageFalloff.Evaluate(normalisedTotalDistance);
        for (int i = 0; i < hitCount; i++)
        {
            amount *= _configuration.ImpactDampenAmount;
        }
        return amount;
    }

    public void LateUpdate()
    {
        // Resets the shared budget once per frame, after the frame's casts.
        _currentFrameRaycastCount = 0;
    }

    /// <summary>
    /// Yields the top pole, then the ring points with latitudes and longitudes each shuffled, then
    /// the bottom pole, all of unit length; the latitude angle is π(lat+1)/(nbLat+1), so with nbLat
    /// 20 index 0 lies π/21 from the top pole.
    /// </summary>
    public IEnumerator<Vector3> GenerateUnitSphere(int nbLong, int nbLat)
    {
        var radius = 1f;
        var _pi = Mathf.PI;
        var _2pi = _pi * 2f;

        yield return (Vector3.up * radius).normalized;

        var latitudes = Enumerable.Range(0, nbLat - 1).OrderBy(x => Random.value);
        foreach (var lat in latitudes)
        {
            var latAngle = _pi * (lat + 1) / (nbLat + 1);
            var sinLat = Mathf.Sin(latAngle);
            var cosLat = Mathf.Cos(latAngle);

            var longitudes = Enumerable.Range(0, nbLong).OrderBy(x => Random.value);
            foreach (var lon in longitudes)
            {
                var lonAngle = _2pi * (lon == nbLong ? 0 : lon) / nbLong;
                var sinLon = Mathf.Sin(lonAngle);
                var cosLon = Mathf.Cos(lonAngle);

                yield return (new Vector3(sinLat * cosLon, cosLat, sinLat * sinLon) * radius).normalized;
            }
        }

        yield return (Vector3.up * -radius).normalized;
    }

    public void AddIgnoredEntity(EntityStats entity)
    {
        // The entity is skipped by ray damage and by the proximity pass; OnNetInstantiate clears
        // this set.
        _ignoredEntityStats.Add(entity);
    }
}
