/*
 * Simulates a passenger's body tumbling as a rigidbody after a crash. Collisions damage the
 * passenger and can break a leg. Once the body has settled and MinCrashTime has run out, it either
 * stands the passenger up or switches to crawling driven by the seat's input. FixedUpdate runs
 * that progression, while HandleCollision records the contact normal CrawlUpdate crawls along and
 * measures impacts against the velocity FixedUpdate last stored. Getting up turns physics off,
 * tells remote proxies by RPC, rolls the body upright and then exits the seat, and the seat's exit
 * event net-destroys this object.
 */
using System.Collections;
using UnityEngine;

public class CrashVehicle : HurtMonoBehavior, IVehicle
{
    /// <summary>
    /// Static, so one effect object is shared by every crash vehicle; DamagePassenger rewrites its
    /// source and amount before each use.
    /// </summary>
    private static EntityEffectFluid _dmgEffect;

    public VehiclePassenger VehicleSeat;

    public float CrawlPower = 10000f;

    public float CrawlTorque = 200f;

    public float MinCrashTime = 3f;

    private Rigidbody _rigidbody;

    public float MinDmgImpulse;

    public float MaxDmgImpulse;

    public float MinDmgAmount;

    public float MaxDmgAmount;

    public float MinLegBreakImpulse;

    public float MaxLegBreakImpulse;

    public float MinLegBreakTime;

    public float MaxLegBreakTime;

    public float MaxTotalLegBreakTime;

    public EntityBinaryEffect BrokenLegEffect;

    private bool _gettingUp;

    private bool _crawling;

    /// <summary>
    /// Countdown in seconds, lowered each non-crawling FixedUpdate; the body may only settle once
    /// it drops below zero.
    /// </summary>
    private float _crashTime;

    /// <summary>
    /// Velocity from the last non-crawling FixedUpdate; HandleCollision compares the post-impact
    /// velocity against it to size the hit.
    /// </summary>
    private Vector3 _lastVelocity;

    /// <summary>
    /// Normal of the most recent contact, the plane CrawlUpdate projects its crawl directions onto.
    /// </summary>
    private Vector3 _lastNormal = Vector3.up;

    /// <summary>
    /// Time of the last damaging hit, used for a one-second damage cooldown.
    /// </summary>
    private float _lastDamageTime;

    /// <summary>
    /// The vehicle's own colliders, which CanGetUp removes from its overlap results so the body
    /// never blocks itself.
    /// </summary>
    private Collider[] _localColliders;

    private void OnNetInstantiate()
    {
        // Undoes the kinematic, no-collision state that StartGetUp leaves behind and restarts the
        // crash countdown.
        _rigidbody.isKinematic = false;
        _rigidbody.detectCollisions = true;

        _crawling = false;
        _gettingUp = false;
        _crashTime = MinCrashTime;
    }

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        if (_dmgEffect == null)
        {
            // Built only by the first instance to wake; later instances reuse the static effect.
            _dmgEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage, EEntityEffectFluidModifierType.AddValueWithMods, 0f, 0f, false, true, true, float.MinValue, float.MaxValue);
            _dmgEffect.OverrideSourceData(EntityEffectSourceData.FallDamage);
        }
        // BrokenLegEffect is replaced only when the resolved proxy is an EntityBinaryEffect;
        // otherwise the assigned value stays.
        EntityBinaryEffect resolvedEffect = Singleton<RuntimeHurtDB>.Instance.ResolveProxy(BrokenLegEffect) as EntityBinaryEffect;
        if (resolvedEffect != null)
        {
            BrokenLegEffect = resolvedEffect;
        }
        // Exiting the seat ends this object's life through OnExit.
        VehicleSeat.PostOnExit += OnExit;
        _localColliders = GetComponentsInChildren<Collider>();
    }

    private void FixedUpdate()
    {
        // With no passenger nothing simulates, and while getting up the coroutines own the
        // transform.
        if (VehicleSeat.Passenger == null || _gettingUp)
        {
            return;
        }

        if (_crawling)
        {
            CrawlUpdate();
            return;
        }

        _crashTime -= Time.fixedDeltaTime;

        _lastVelocity = _rigidbody.velocity;

        // A squared magnitude under 4 means under 2 m/s of speed and under 2 rad/s of spin.
        if (_rigidbody.velocity.sqrMagnitude < 4f && _rigidbody.angularVelocity.sqrMagnitude < 4f && !_gettingUp && _crashTime < 0f)
        {
            if (CanGetUp())
            {
                StartGetUp();
            }
            else
            {
                // Setting _crawling first means the crawl message goes out once, because later
                // steps branch to CrawlUpdate.
                _crawling = true;
                HNetworkView passengerView = TryGetPassengerNetworkView();
                if(passengerView == null)
                {
                    Debug.LogWarningFormat(VehicleSeat.Passenger, "Couldn't find networkView for passenger {0}, Couldn't send crawl message", (object)VehicleSeat.Passenger.name);
                } else
                if (!passengerView.Owner.isServer)
                {
                    // Sent only to a client owner; a server-owned passenger gets no message.
                    this.RPC("ShowCrawlMessage", passengerView.Owner);
                }
            }
        }
    }

    private void StartGetUp()
    {
        _gettingUp = true;
        // Kinematic with collisions off, the body stops reacting to physics and HandleCollision
        // receives no more contacts while the roll coroutine moves it.
        _rigidbody.isKinematic = true;
        _rigidbody.detectCollisions = false;

        this.RPC("GetUpFromCrash", uLink.RPCMode.Others);
        // The roll finishes after 0.25 s, well before the seat exit fires at 1.5 s.
        StartCoroutine(RollPosition(0.25f));
        StartCoroutine(Exit(1.5f));
    }

    private void CrawlUpdate()
    {
        // Crawl forces and the stand-up retry only happen while the body is nearly still, under
        // the same 2 m/s and 2 rad/s limits as settling.
        if (_rigidbody.velocity.sqrMagnitude < 4f && _rigidbody.angularVelocity.sqrMagnitude < 4f)
        {
            if (CanGetUp())
            {
                StartGetUp();
                return;
            }

            // Crawl forward is the body's up axis flattened onto the last contact surface, and
            // sideways is the normal crossed with it. Forward beats backward and left beats right
            // when both are held.
            Vector3 crawlForward = Vector3.ProjectOnPlane(transform.up, _lastNormal).normalized;
            Vector3 crawlSideways = Vector3.Cross(_lastNormal, crawlForward);
            if (VehicleSeat.CurrentInput.Forward)
            {
                _rigidbody.AddForce(crawlForward * CrawlPower);
            }
            else if (VehicleSeat.CurrentInput.Backward)
            {
                _rigidbody.AddForce(crawlForward * (0f - CrawlPower));
            }
            if (VehicleSeat.CurrentInput.StrafeLeft)
            {
                _rigidbody.AddForce(crawlSideways * (0f - CrawlPower));
            }
            else if (VehicleSeat.CurrentInput.StrafeRight)
            {
                _rigidbody.AddForce(crawlSideways * CrawlPower);
            }
        }
    }

    private bool CanGetUp()
    {
        // Tests a standing-sized column with three spheres. For example, the centre is 1.1 above
        // the pivot, so the bottom sphere sits at 1.1 - 1 + 0.36 = 0.46 and the top at 1.1 + 1 -
        // 0.36 = 1.74, spanning 0.1 to 2.1.
        float columnHeight = 2f;
        float sphereRadius = 0.36f;
        Vector3 columnCentre = transform.position + Vector3.up * 1.1f;
        if (PhysicsHelpers.IsInRock(columnCentre, debug: false))
        {
            return false;
        }
        Vector3 bottomCentre = columnCentre - Vector3.up * (columnHeight / 2f) + Vector3.up * sphereRadius;
        Vector3 topCentre = columnCentre + Vector3.up * (columnHeight / 2f) - Vector3.up * sphereRadius;
        int bottomHits = Physics.OverlapSphereNonAlloc(bottomCentre, sphereRadius, PhysicsHelpers.ColliderBuffer, LayerMaskManager.CrashVehicleStandUp, QueryTriggerInteraction.Ignore);
        // Each hit that is one of the vehicle's own colliders is subtracted, so only foreign
        // geometry counts. The middle and top spheres repeat this check, and any leftover hit
        // means the passenger cannot stand.
        for (int i = bottomHits - 1; i >= 0; i--)
        {
            for (int j = 0; j < _localColliders.Length; j++)
            {
                if (PhysicsHelpers.ColliderBuffer[i] == _localColliders[j])
                {
                    bottomHits--;
                    break;
                }
            }
        }
        if (bottomHits > 0)
        {
            return false;
        }
        int middleHits = Physics.OverlapSphereNonAlloc(columnCentre, sphereRadius, PhysicsHelpers.ColliderBuffer, LayerMaskManager.CrashVehicleStandUp, QueryTriggerInteraction.Ignore);
        for (int k = middleHits - 1; k >= 0; k--)
        {
            for (int l = 0; l < _localColliders.Length; l++)
            {
                if (PhysicsHelpers.ColliderBuffer[k] == _localColliders[l])
                {
                    middleHits--;
                    break;
                }
            }
        }
        if (middleHits > 0)
        {
            return false;
        }
        int topHits = Physics.OverlapSphereNonAlloc(topCentre, sphereRadius, PhysicsHelpers.ColliderBuffer, LayerMaskManager.CrashVehicleStandUp, QueryTriggerInteraction.Ignore);
        for (int m = topHits - 1; m >= 0; m--)
        {
            for (int n = 0; n < _localColliders.Length; n++)
            {
                if (PhysicsHelpers.ColliderBuffer[m] == _localColliders[n])
                {
                    topHits--;
                    break;
                }
            }
        }
        if (topHits > 0)
        {
            return false;
        }
        return true;
    }

    private void Exit()
    {
        // Expects a seated passenger with an EntityReferenceCache; the exit point is the seat
        // offset carried through this transform's rotation and scale.
        EntityReferenceCache passengerCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(VehicleSeat.Passenger.transform);
        passengerCache.Motor.InitiateExitVehicle(transform.position + transform.TransformVector(VehicleSeat.GetSeatOffset()));
    }

    private IEnumerator Exit(float timeToExit)
    {
        yield return new WaitForSeconds(timeToExit);
        Exit();
    }

    private IEnumerator RollPosition(float blendTime)
    {
        Quaternion startRot = transform.rotation;
        // Turns the body to face horizontally along its former down axis. If that axis was
        // vertical, the projection is zero, so the current forward is flattened instead.
        Vector3 xzForward = Vector3.ProjectOnPlane(-transform.up, Vector3.up);
        Vector3 startPos = transform.position;
        Vector3 targetPos = transform.position - VehicleSeat.SeatOffset / 2f;
        if (xzForward == Vector3.zero)
        {
            xzForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
        }
        xzForward = xzForward.normalized;
        Quaternion targetRot = Quaternion.LookRotation(xzForward);
        float t = 0f;
        _rigidbody.isKinematic = true;
        // The blend factor can pass 1 on the last frame; Slerp and Lerp clamp it, so the body ends
        // exactly at the target.
        while (t < blendTime)
        {
            t += Time.deltaTime;
            transform.rotation = Quaternion.Slerp(startRot, targetRot, t / blendTime);
            transform.position = Vector3.Lerp(startPos, targetPos, t / blendTime);
            yield return null;
        }
    }

    private void DamagePassenger(float amount)
    {
        EntityStats entityStats = TryGetPassengerStats();
        if (entityStats != null)
        {
            // The absolute value makes a negative amount damage too, and the source is reset each
            // call because the effect object is shared.
            float absAmount = Mathf.Abs(amount);
            _dmgEffect.OverrideSourceData(EntityEffectSourceData.FallDamage);
            _dmgEffect.SetAmount(absAmount);
            _dmgEffect.Apply(entityStats, EHitboxItem.None, 1f);
        }
        else
        {
            Debug.LogWarningFormat("crash vehicle could not find EntityStats for passenger {0}", (VehicleSeat == null || VehicleSeat.Passenger == null) ? "NULL PASSENGER" : VehicleSeat.Passenger.name);
        }
    }

    private void BreakLeg(float timeBroken)
    {
        EntityStats entityStats = TryGetPassengerStats();
        if (entityStats != null)
        {
            entityStats.AddBinaryEffect(BrokenLegEffect, timeBroken, float.MaxValue);
        }
        else
        {
            Debug.LogWarningFormat(VehicleSeat.LastPassenger, "crash vehicle could not find EntityStats for passenger {0}", (object)VehicleSeat.LastPassenger.name);
        }
    }

    private EntityStats TryGetPassengerStats()
    {
        // Returns null when the seat is empty or the passenger lacks an EntityReferenceCache,
        // warning in the second case; TryGetPassengerNetworkView follows the same rules.
        if (VehicleSeat.Passenger == null)
        {
            return null;
        }
        EntityReferenceCache passengerCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(VehicleSeat.Passenger.transform);
        if (passengerCache == null)
        {
            Debug.LogWarningFormat(VehicleSeat.Passenger, "Passenger {0} was missing EntityReferenceCache, returning null EntityStats", (object)VehicleSeat.Passenger.name);
            return null;
        }
        return passengerCache.Stats;
    }

    private HNetworkView TryGetPassengerNetworkView()
    {
        if (VehicleSeat.Passenger == null)
        {
            return null;
        }
        EntityReferenceCache passengerCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(VehicleSeat.Passenger.transform);
        if (passengerCache == null)
        {
            Debug.LogWarningFormat(VehicleSeat.Passenger, "Passenger {0} was missing EntityReferenceCache, returning null networkView", (object)VehicleSeat.Passenger.name);
            return null;
        }
        return passengerCache.networkView;
    }

    private void OnExit()
    {
        // The vehicle only exists to carry a passenger, so the seat's exit destroys it over the
        // network.
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    public bool HasDriver()
    {
        return VehicleSeat.Passenger != null;
    }

    public GameObject GetDriver()
    {
        return VehicleSeat.Passenger;
    }

    /// <summary>
    /// Returns true when there is no driver, the opposite of HasDriver.
    /// </summary>
    public bool IsEmpty()
    {
        return !HasDriver();
    }

    public void EnsureEmpty(bool killPassengers = false, Inventory deathDropStorage = null)
    {
        VehicleSeat.EnsureEmpty(killPassengers, deathDropStorage);
    }

    public bool IsSleeping()
    {
        return false;
    }

    public bool IsKittedOut()
    {
        return true;
    }

    public void SetMass(float mass)
    {
        // Writes the mass only when it really changed.
        if (!Mathf.Approximately(mass, _rigidbody.mass))
        {
            _rigidbody.mass = mass; 
        }
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public Vector3 GetVelocity()
    {
        return _rigidbody.velocity;
    }

    public VehiclePassenger[] GetPassengers()
    {
        Debug.LogWarning("You shouldn't call GetPassengers() on crash vehicle, use CrashVehicle.VehicleSeat instead");
        // Always a one-element array holding VehicleSeat.
        return new VehiclePassenger[1]
        {
            VehicleSeat
        };
    }

    private void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
    }

    private void HandleCollision(Collision collision)
    {
        if (collision.contacts.Length < 1)
        {
            return;
        }
        // The contact normal is stored before the early returns, so crawling gets a fresh surface
        // even during the damage cooldown.
        _lastNormal = collision.contacts[0].normal;
        // One second between damage hits; during it, leg breaks are skipped too, and a leg break
        // alone does not restart the cooldown.
        if (_gettingUp || Time.time - _lastDamageTime < 1f)
        {
            return;
        }
        // The velocity change since the last FixedUpdate, squared. For example, MinDmgImpulse 10,
        // MaxDmgImpulse 30 and a change of 20 give t = 0.5, so the damage lands midway between
        // MinDmgAmount and MaxDmgAmount.
        float sqrMagnitude = (_rigidbody.velocity - _lastVelocity).sqrMagnitude;
        if (sqrMagnitude > MinDmgImpulse)
        {
            _lastDamageTime = Time.time;
            float t = Mathf.InverseLerp(MinDmgImpulse, MaxDmgImpulse, sqrMagnitude);
            float amount = Mathf.Lerp(MinDmgAmount, MaxDmgAmount, t);
            DamagePassenger(amount);
        }
        if (sqrMagnitude > MinLegBreakImpulse)
        {
            // InverseLerp clamps, so any change beyond MaxLegBreakImpulse gives MaxLegBreakTime.
            float legBreakT = Mathf.InverseLerp(MinLegBreakImpulse, MaxLegBreakImpulse, sqrMagnitude);
            float timeBroken = Mathf.Lerp(MinLegBreakTime, MaxLegBreakTime, legBreakT);
            BreakLeg(timeBroken);
        }
    }

    public void SetCrashTime(float crashTime)
    {
        // Overrides the countdown; a value below zero lets the body settle as soon as it is slow
        // enough.
        _crashTime = crashTime;
    }
}
