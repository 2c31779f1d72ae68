/*
 * Server-side helicopter physics and engine state. Each physics step, FixedUpdate turns the
 * driver's input into lift, yaw and pitch/roll torques. When that input is stale, a full-throttle
 * fallback is used instead. The forces are scaled by engine spin-up, engine durability and an
 * altitude curve. ConsumeFuel burns fuel on a timer, decides _powered and broadcasts it to clients
 * through InvalidateServer; seat enter and exit and storage changes also call it. The Set* methods
 * report installed parts, which gate main-rotor lift, tail-rotor yaw and rockets. Sweeping
 * raycasts model blade strikes, and OnCollisionEnter turns impacts into damage.
 */
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

public class VehicleHelicopter : VehicleBase, IVehiclePowered, IVehicle
{
    /// <summary>
    /// Cap on the length of the push vector in OnCollisionEnter when the vehicle is empty or
    /// unpowered; 15 squared is the 225 threshold used there.
    /// </summary>
    private const float MAX_COLLISION_IMPULSE = 15f;

    /// <summary>
    /// Local-space point where lift is applied; its velocity also measures descent speed for rotor
    /// drag.
    /// </summary>
    public Vector3 ForceApplicationPoint;

    /// <summary>
    /// Common scale for every lift and torque in FixedUpdate, and it is squared inside the rotor
    /// drag term.
    /// </summary>
    public float GlobalForceMultiplier;

    /// <summary>
    /// Maps the input direction's pitch angle, wrapped to -180..180 degrees, to pitch torque.
    /// </summary>
    public AnimationCurve PitchCurve;

    /// <summary>
    /// Maps the input direction's yaw angle, wrapped to -180..180 degrees, to roll torque.
    /// </summary>
    public AnimationCurve RollCurve;

    public float YawMultiplier = 0.1f;

    public float PitchMultiplier = 1f;

    public float RollMultiplier = 1f;

    public float IdleThrottle = 0.2f;

    public float FullThrottle = 1f;

    public float DropThrottle = 0.1f;

    public float ThrottleRotorDragMultiplier = 1.3f;

    public float RotorDragMultiplier = 0.5f;

    public float MaxRotorDragForce = 9999999f;

    public float TimePerFuel = 60f;

    public float SpinUpTime = 6f;

    public float MainRotorRadius = 3f;

    public float TailRotorRadius = 0.8f;

    /// <summary>
    /// Sweep rate of the single strike ray per rotor; 240 RPM is 1440 degrees per second at full
    /// engine speed.
    /// </summary>
    public float RotorCastRotationRPM = 240f;

    public float BladeImpactVelocity = 20f;

    public float ImpulseDamageMuliplier = 0.001f;

    public float TailRotorMissingForce = 20f;

    public float RocketLaunchSpeed = 10f;

    private bool _isFrozen;

    private bool _lastUpdateTrigger;

    private bool _hasEngine;

    private bool _hasMainRotor;

    private bool _hasTailRotor;

    private bool _powered;

    /// <summary>
    /// Seconds left on the current fuel unit. It counts down only while powered, and each burned
    /// fuel item adds _secondsPerFuel to it.
    /// </summary>
    private float _nextFuelConsumption;

    /// <summary>
    /// Engine spin state from 0 to 1. With SpinUpTime 6 it rises or falls by 1/6 per second.
    /// </summary>
    private float _engineSpeedNormalized;

    public ItemGeneratorAsset FuelItem;

    private float _secondsPerFuel;

    public Transform MainRotor;

    public Transform TailRotor;

    public KeyObject EngineSlotKey;

    public KeyObject MainRotorSlotKey;

    public KeyObject TailRotorSlotKey;

    public KeyObject RocketAmmoSlotKey;

    private float _rotorCastRotation;

    public AnimationCurve TailDamageCurve;

    public AnimationCurve BodyDamageCurve;

    public AnimationCurve SkidDamageCurve;

    public AnimationCurve AltitudeLiftMultiplier;

    public ImpulseEffectAsset RotorImpactEffect;

    public GameObject RocketPrefab;

    public Vector3[] RocketFirePositions;

    /// <summary>
    /// Round-robin index into RocketFirePositions.
    /// </summary>
    private int _nextRocketFire;

    private bool _hasRockets;

    /// <summary>
    /// Previous Primary state, so a rocket fires once per press and not every step while held.
    /// </summary>
    private bool _lastPrimaryTrigger;

    /// <summary>
    /// Input used when the driver's input is outdated: full throttle and a straight-ahead
    /// direction, which gives zero pitch and roll angles.
    /// </summary>
    private InputControls _fallbackControls;

    /// <summary>
    /// Shared source data for this vehicle's own collision damage; OnCollisionEnter overwrites its
    /// fields before use.
    /// </summary>
    private EntityEffectSourceData _collisionDamageSourceData = new EntityEffectSourceData
    {
        HasLocation = true,
        SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact"
    };

    /// <summary>
    /// Clears part flags and engine state, so a newly network-instantiated vehicle has no parts and
    /// a stopped rotor until the Set* methods report them.
    /// </summary>
    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _hasMainRotor = false;
        _hasTailRotor = false;
        _hasEngine = false;
        _isFrozen = false;
        _nextFuelConsumption = 0f;
        _engineSpeedNormalized = 0f;
    }

    protected override void Awake()
    {
        base.Awake();
        // Every seat's enter/exit events are hooked, but the handlers only act on the driver
        // seat's state.
        for (int i = 0; i < _passengers.Length; i++)
        {
            _passengers[i].OnEnter += OnEnter;
            _passengers[i].PostOnExit += OnExit;
        }
        // Storage changes, such as fuel being added, can power the engine back on.
        _refCache.Storage.Invalidated += StorageOnInvalidated;
        _fallbackControls = new InputControls
        {
            Forward = true,
            DirectionVector = Vector3.forward
        };
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Stale driver input is replaced by the fallback controls.
        InputControls inputControls = (!DriverSeat.HasOutdatedInput()) ? DriverSeat.CurrentInput : _fallbackControls;
        if (_powered)
        {
            _nextFuelConsumption -= Time.fixedDeltaTime;
        }
        // With SpinUpTime 6 and a 0.02 s step, each step moves by about 0.0033, so a full spin-up
        // takes 300 steps.
        _engineSpeedNormalized += ((!_powered) ? (-1f) : 1f) / SpinUpTime * Time.fixedDeltaTime;
        _engineSpeedNormalized = Mathf.Clamp01(_engineSpeedNormalized);
        // The fuel timer ran out while powered, so burn the next unit or lose power.
        if (_powered && _nextFuelConsumption < 0f)
        {
            ConsumeFuel();
        }
        // Forces stop only once the rotor has fully spun down; during spin-down lift and torques
        // still apply.
        if ((IsSleeping() || !_powered) && _engineSpeedNormalized <= 0f)
        {
            return;
        }
        bool hasPilot = DriverSeat.HasPassenger();
        if (!hasPilot && _engineSpeedNormalized <= 0f)
        {
            return;
        }
        ItemObject slot = InventoryExtensions.GetSlot(_refCache.Storage, EngineSlotKey);
        // Power factor when no engine item sits in the slot.
        float powerFactor = 0.5f;
        if (slot != null)
        {
            ItemComponentDurabilityStorage engineDurability = slot.GetComponent<ItemComponentDurabilityStorage>();
            // Durability fraction, offset by an inherited constant and clamped to 0..1.
            powerFactor = Mathf.Clamp01(engineDurability.DurabilityValue / engineDurability.DurabilityMax + MAX_GROUNDED_DRAG);
        }
        // For example, factor 0.8 at engine speed 0.5 gives 0.4 of full force.
        powerFactor *= _engineSpeedNormalized;
        _lastUpdateTrigger = inputControls.SecondaryTrigger;
        // Rockets fire only on the press edge of Primary and only when rockets are installed.
        if (_hasRockets && inputControls.Primary && !_lastPrimaryTrigger)
        {
            AttemptRocketFire();
        }
        _lastPrimaryTrigger = inputControls.Primary;
        Vector3 localLift = Vector3.zero;
        // Forward, Backward and neither select full, drop or idle throttle, in that order of
        // priority.
        if (inputControls.Forward)
        {
            localLift += Vector3.up * FullThrottle * GlobalForceMultiplier;
        }
        else if (inputControls.Backward)
        {
            localLift += Vector3.up * DropThrottle * GlobalForceMultiplier;
        }
        else
        {
            localLift += Vector3.up * IdleThrottle * GlobalForceMultiplier;
        }
        // Hub velocity in local space; descentSpeed is positive when moving along the vehicle's
        // local down.
        Vector3 hubVelocity = base.transform.InverseTransformVector(_rigidbody.GetRelativePointVelocity(ForceApplicationPoint));
        float descentSpeed = Vector3.Dot(hubVelocity, Vector3.down);
        // Descent adds upward drag that grows with the square of speed. For example, descending at
        // 4 with Forward, RotorDragMultiplier 0.5 and ThrottleRotorDragMultiplier 1.3 scales the
        // speed to 2.6. That squares, with GlobalForceMultiplier g, to 6.76g², and after the clamp
        // it is multiplied again by 0.5.
        if (descentSpeed > 0f)
        {
            if (inputControls.Backward)
            {
                descentSpeed *= RotorDragMultiplier * 0.3f;
            }
            else if (inputControls.Forward)
            {
                descentSpeed *= RotorDragMultiplier * ThrottleRotorDragMultiplier;
            }
            float rotorDrag = descentSpeed * GlobalForceMultiplier * descentSpeed * GlobalForceMultiplier;
            rotorDrag = Mathf.Clamp(rotorDrag, 0f, MaxRotorDragForce);
            localLift += Vector3.up * rotorDrag * RotorDragMultiplier;
        }
        // Lift and all yaw torques are scaled by this curve of world height.
        float altitudeMultiplier = AltitudeLiftMultiplier.Evaluate(base.transform.position.y);
        localLift *= altitudeMultiplier;
        Vector3 worldLift = base.transform.TransformVector(localLift);
        Vector3 liftPoint = base.transform.TransformPoint(ForceApplicationPoint);
        // Lift is applied only with a main rotor installed.
        if (_hasMainRotor)
        {
            _rigidbody.AddForceAtPosition(worldLift * powerFactor, liftPoint);
        }
        // Yaw needs a tail rotor; left turns about local down and right about local up.
        if (inputControls.StrafeLeft && _hasTailRotor)
        {
            _rigidbody.AddRelativeTorque(Vector3.down * YawMultiplier * GlobalForceMultiplier * powerFactor * altitudeMultiplier);
        }
        if (inputControls.StrafeRight && _hasTailRotor)
        {
            _rigidbody.AddRelativeTorque(Vector3.up * YawMultiplier * GlobalForceMultiplier * powerFactor * altitudeMultiplier);
        }
        // Look steering is skipped while head-looking or when the direction is near zero.
        if (!inputControls.Headlook && Vector3.Distance(inputControls.DirectionVector, Vector3.zero) > 0.01f)
        {
            bool inverted = false;
            if (hasPilot)
            {
                EntityReferenceCache driverRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(DriverSeat.Passenger.transform);
                inverted = driverRefCache.PlayerOptions.CurrentConfig.InvertHelicopterPitch;
            }
            // Euler angles come back in 0..360, so values above 180 are wrapped. For example, 350
            // becomes -10. The x angle drives pitch, optionally inverted by the pilot's option,
            // and the y angle drives negated roll.
            Vector3 eulerAngles = Quaternion.LookRotation(inputControls.DirectionVector).eulerAngles;
            Vector3 lookTorque = new Vector3(PitchCurve.Evaluate((!(eulerAngles.x > 180f)) ? eulerAngles.x : (eulerAngles.x - 360f)) * PitchMultiplier * ((!inverted) ? 1f : (-1)), 0f, (0f - RollCurve.Evaluate((!(eulerAngles.y > 180f)) ? eulerAngles.y : (eulerAngles.y - 360f))) * RollMultiplier);
            _rigidbody.AddRelativeTorque(lookTorque * GlobalForceMultiplier * powerFactor);
        }
        // Strike sweeps run every powered step, even with no pilot.
        UpdateRotorCasts(Time.fixedDeltaTime);
        // With exactly one rotor installed, a constant yaw torque is added: positive about up with
        // only the main rotor, negative with only the tail rotor.
        if (_hasTailRotor != _hasMainRotor)
        {
            _rigidbody.AddTorque(base.transform.TransformVector(new Vector3(0f, TailRotorMissingForce, 0f)) * GlobalForceMultiplier * powerFactor * ((!_hasTailRotor) ? 1f : (-1f)) * altitudeMultiplier);
        }
    }

    protected override void SetRealRigidbody()
    {
        base.SetRealRigidbody();
        // Moves the center of mass one unit forward in local space.
        _rigidbody.centerOfMass += Vector3.forward * 1f;
    }

    private void AttemptRocketFire()
    {
        ItemObject slot = InventoryExtensions.GetSlot(_refCache.Storage, RocketAmmoSlotKey);
        // Oxide hook
        if (Interface.CallHook("OnHelicopterRocketFire", this, slot) != null) return;

        if (slot == null || slot.StackSize <= 0)
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Vehicles/No Rockets Loaded", DriverSeat.Passenger.HNetworkView().Owner);
            return;
        }
        NetworkInstantiateConfig instantiateConfig = RocketPrefab.GetComponent<NetworkInstantiateConfig>();
        // Wraps the index before use; with 4 positions, shots cycle 0, 1, 2, 3, 0.
        _nextRocketFire %= RocketFirePositions.Length;
        Vector3 firePosition = RocketFirePositions[_nextRocketFire];
        _nextRocketFire++;
        // The local offset is rotated into world space at the helicopter's current pose.
        GameObject rocket = Singleton<HNetworkManager>.Instance.NetInstantiate(instantiateConfig, base.transform.position + base.transform.rotation * firePosition, base.transform.rotation);
        ExplosiveDynamicServer explosive = rocket.GetComponent<ExplosiveDynamicServer>();
        // Explosion settings come from the loaded ammo item, and the rocket ignores hits on this
        // helicopter.
        explosive.Configuration = slot.GetComponent<ItemComponentRocektConfig>().ExplosionConfig;
        explosive.SourceObject = base.gameObject;
        BasicRocket basicRocket = rocket.GetComponent<BasicRocket>();
        basicRocket.IgnoreHitsAgainst = base.gameObject;
        // Each shot uses one ammo item.
        slot.ReduceStackSize(1);
    }

    private void UpdateRotorCasts(float deltaTime)
    {
        // At 240 RPM, a 0.02 s step and full engine speed, the ray advances 28.8 degrees per step.
        _rotorCastRotation += RotorCastRotationRPM / 60f * 360f * deltaTime * _engineSpeedNormalized;
        _rotorCastRotation %= 360f;
        Vector3 direction = Quaternion.Euler(0f, _rotorCastRotation, 0f) * Vector3.forward;
        if (_hasMainRotor)
        {
            Vector3 mainOrigin = MainRotor.position;
            Vector3 mainDirection = MainRotor.transform.TransformDirection(direction);
            if (Physics.Raycast(mainOrigin, mainDirection, out RaycastHit hitInfo, MainRotorRadius, (int)LayerMaskManager.PlayerLayers | (int)LayerMaskManager.TerrainConstructionsMachinesDefault))
            {
                // Hits farther from the hub count more; with radius 3, a hit at 1.5 and full speed
                // gives 0.5.
                float impactPercent = Mathf.InverseLerp(0f, MainRotorRadius, hitInfo.distance) * _engineSpeedNormalized;
                ImpulseEffectContext impulseEffectContext = new ImpulseEffectContext
                {
                    HitEntity = networkView,
                    Hitbox = EHitboxItem.None,
                    HitLocal = false,
                    ImpactPercent = impactPercent,
                    MaterialHit = EMaterialType.Metal,
                    Normal = hitInfo.normal,
                    Position = hitInfo.point,
                    SourceLocal = false,
                    Velocity = MainRotor.transform.TransformDirection(Quaternion.Euler(0f, 90f, 0f) * direction * impactPercent * BladeImpactVelocity)
                };
                // Equal and opposite impulse to the blade's tangential velocity, which is the
                // sweep direction turned 90 degrees, pushes the helicopter back.
                _rigidbody.AddForceAtPosition(-impulseEffectContext.Velocity, hitInfo.point, ForceMode.Impulse);
                Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(RotorImpactEffect, impulseEffectContext);
                // Wear on the main rotor item scales with impactPercent.
                ItemObject slot = InventoryExtensions.GetSlot(_refCache.Storage, MainRotorSlotKey);
                if (slot != null)
                {
                    ItemComponentDurabilityStorage durability = slot.GetComponent<ItemComponentDurabilityStorage>();
                    if (durability != null)
                    {
                        durability.TriggerWear(slot, impactPercent, hitInfo.point, EMaterialType.Metal);
                    }
                }
                EntityStats entityStats = null;
                // Stats are taken from a hitbox if present, otherwise from the hit object itself.
                HitboxIdentifier hitbox = hitInfo.transform.GetComponent<HitboxIdentifier>();
                if (hitbox != null)
                {
                    entityStats = hitbox.Stats;
                }
                if (entityStats == null)
                {
                    entityStats = hitInfo.transform.GetComponent<EntityStats>();
                }
                if (entityStats != null)
                {
                    EntityEffectSourceData entityEffectSourceData = new EntityEffectSourceData
                    {
                        EntitySource = base.gameObject,
                        HasLocation = true,
                        Location = hitInfo.point,
                        Normal = hitInfo.normal,
                        Velocity = impulseEffectContext.Velocity,
                        SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact",
                        Value = 500f
                    };
                    // Damage is a flat 500 on every step the ray hits, regardless of
                    // impactPercent.
                    entityStats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Damage).AddValue(500f, entityEffectSourceData);
                }
            }
        }
        if (!_hasTailRotor)
        {
            return;
        }
        Vector3 tailOrigin = TailRotor.position;
        Vector3 tailDirection = TailRotor.transform.TransformDirection(direction);
        // Tail rotor strike, handled as for the main rotor, but with the tail rotor's origin, cast
        // length, slot and item.
        if (Physics.Raycast(tailOrigin, tailDirection, out RaycastHit tailHitInfo, TailRotorRadius, (int)LayerMaskManager.PlayerLayers | (int)LayerMaskManager.TerrainConstructionsMachinesDefault))
        {
            float tailImpactPercent = Mathf.InverseLerp(0f, MainRotorRadius, tailHitInfo.distance) * _engineSpeedNormalized;
            ImpulseEffectContext tailImpulseEffectContext = new ImpulseEffectContext
            {
                HitEntity = networkView,
                Hitbox = EHitboxItem.None,
                HitLocal = false,
                ImpactPercent = tailImpactPercent,
                MaterialHit = EMaterialType.Metal,
                Normal = tailHitInfo.normal,
                Position = tailHitInfo.point,
                SourceLocal = false,
                Velocity = TailRotor.transform.TransformDirection(Quaternion.Euler(0f, 90f, 0f) * direction * tailImpactPercent * BladeImpactVelocity)
            };
            _rigidbody.AddForceAtPosition(-tailImpulseEffectContext.Velocity, tailHitInfo.point, ForceMode.Impulse);
            Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(RotorImpactEffect, tailImpulseEffectContext);
            ItemObject tailSlot = InventoryExtensions.GetSlot(_refCache.Storage, TailRotorSlotKey);
            if (tailSlot != null)
            {
                ItemComponentDurabilityStorage tailDurability = tailSlot.GetComponent<ItemComponentDurabilityStorage>();
                if (tailDurability != null)
                {
                    tailDurability.TriggerWear(tailSlot, tailImpactPercent, tailHitInfo.point, EMaterialType.Metal);
                }
            }
            EntityStats tailStats = null;
            HitboxIdentifier tailHitbox = tailHitInfo.transform.GetComponent<HitboxIdentifier>();
            if (tailHitbox != null)
            {
                tailStats = tailHitbox.Stats;
            }
            if (tailStats == null)
            {
                tailStats = tailHitInfo.transform.GetComponent<EntityStats>();
            }
            if (tailStats != null)
            {
                EntityEffectSourceData fluidicValue = new EntityEffectSourceData
                {
                    EntitySource = base.gameObject,
                    HasLocation = true,
                    Location = tailHitInfo.point,
                    Normal = tailHitInfo.normal,
                    Velocity = tailImpulseEffectContext.Velocity,
                    SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact",
                    Value = 500f
                };
                tailStats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Damage).AddValue(500f, fluidicValue);
            }
        }
    }

    /// <summary>
    /// When the driver seat is occupied, tries to power the engine.
    /// </summary>
    private void OnEnter()
    {
        if (DriverSeat.HasPassenger())
        {
            ConsumeFuel();
        }
    }

    /// <summary>
    /// Powers off when the driver seat is empty, and broadcasts state in every case.
    /// </summary>
    private void OnExit()
    {
        if (!DriverSeat.HasPassenger())
        {
            _powered = false;
        }
        InvalidateServer();
    }

    /// <summary>
    /// Three outcomes. Without an engine, power goes off. Unpowered with fuel time left, it resumes
    /// without burning an item. Otherwise it burns one fuel item; a ConsumeItem return of 0 adds
    /// _secondsPerFuel to the timer, so -0.01 with 60 gives 59.99, and any other return powers off.
    /// </summary>
    private void ConsumeFuel()
    {
        if (!IsKittedOut())
        {
            _powered = false;
            InvalidateServer();
        }
        else if (!_powered && _nextFuelConsumption > 0f)
        {
            _powered = true;
            InvalidateServer();
            return;
        }
        else
        {
            _powered = true;
            if (InventoryUtilities.ConsumeItem(_refCache.Storage, FuelItem, 1) == 0)
            {
                _nextFuelConsumption += _secondsPerFuel;
                _powered = true;
                InvalidateServer();
            }
            else if (_powered)
            {
                _powered = false;
                InvalidateServer();
            }
        }
    }

    /// <summary>
    /// Only the engine counts toward being ready to run.
    /// </summary>
    public override bool IsKittedOut()
    {
        return _hasEngine;
    }

    /// <summary>
    /// Removes the previous buffered state RPC, so clients joining later get only the latest
    /// powered and lights state. It also sends the server time, which lets the proxy judge the
    /// message's age.
    /// </summary>
    protected override void InvalidateServer()
    {
        RemoveRPCsByName("UpdateStateClient");
        this.RPC("UpdateStateClient", uLink.RPCMode.OthersBuffered, _powered, _lightsOn, uLink.NetworkTime.serverTime);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.contacts == null || collision.contacts.Length == 0)
        {
            return;
        }
        IVelocityProvider velocityProvider = collision.transform.GetComponentByInterfaceInAncestors<IVelocityProvider>();
        EntityStats entityStats = collision.transform.GetComponentInAncestors<EntityStats>();
        if (velocityProvider != null)
        {
            Vector3 pushVector = collision.relativeVelocity * -2f;
            pushVector.y = 1f;
            if ((IsEmpty() || !_powered) && pushVector.sqrMagnitude > 225f)
            {
                pushVector = pushVector.normalized * MAX_COLLISION_IMPULSE;
            }
        }
        // Damages the other entity when relative speed exceeds 10 (squared 100). Entities whose
        // time-alive value is under 20 are spared. At speed 12, excessSpeed is 7 and the damage
        // value is -63.
        if (collision.relativeVelocity.sqrMagnitude > 100f && entityStats != null)
        {
            IEntityFluidEffect timeAliveEffect = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.TimeAlive);
            if (timeAliveEffect != null && timeAliveEffect.GetValue() < 20f)
            {
                return;
            }
            float excessSpeed = collision.relativeVelocity.magnitude - 5f;
            IEntityFluidEffect damageEffect = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Damage);
            if (damageEffect != null)
            {
                // No damage to a vehicle whose passenger was this driver seat's last passenger.
                CrashVehicle crashVehicle = entityStats.GetComponent<CrashVehicle>();
                if ((bool)crashVehicle)
                {
                    GameObject passenger = crashVehicle.VehicleSeat.Passenger;
                    if ((bool)passenger && passenger == DriverSeat.LastPassenger)
                    {
                        return;
                    }
                }
                // Blame goes to the current driver if any, else to the helicopter.
                _collisionDamageSourceData.EntitySource = ((DriverSeat.Passenger != null) ? DriverSeat.Passenger : base.gameObject);
                _collisionDamageSourceData.Location = collision.contacts[0].point;
                _collisionDamageSourceData.Normal = collision.contacts[0].normal;
                _collisionDamageSourceData.Value = (0f - excessSpeed) * 5f;
                _collisionDamageSourceData.Velocity = collision.relativeVelocity * -100f;
                damageEffect.AddValue((0f - excessSpeed) * 9f, new EntityEffectSourceData
                {
                    EntitySource = ((DriverSeat.Passenger != null) ? DriverSeat.Passenger : base.gameObject),
                    HasLocation = true,
                    Location = collision.contacts[0].point,
                    Normal = collision.contacts[0].normal,
                    Value = (0f - excessSpeed) * 5f,
                    Velocity = collision.relativeVelocity * -100f,
                    SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact"
                }, true, false);
            }
        }
        if (collision.relativeVelocity.sqrMagnitude > 30f)
        {
            // Effect intensity is the squared speed over 300; for example, 150 gives 0.5.
            EffectManagerServer.CarImpactServer(collision.contacts[0].point, Quaternion.identity, Mathf.InverseLerp(0f, 300f, collision.relativeVelocity.sqrMagnitude));
        }
        // The contact point in local space picks the zone: z below -2.4 is the tail, y below 0.325
        // is the skids, and everything else is the body.
        Vector3 localContact = base.transform.InverseTransformPoint(collision.contacts[0].point);
        // An impulse magnitude of 5000 gives a raw value of 5 before the zone curve.
        float damage = collision.impulse.magnitude * ImpulseDamageMuliplier;
        if (localContact.z < -2.4f)
        {
            damage = TailDamageCurve.Evaluate(damage);
            if (damage > 0f && _hasTailRotor)
            {
                ItemObject slot = InventoryExtensions.GetSlot(_refCache.Storage, TailRotorSlotKey);
                if (slot != null)
                {
                    ItemComponentDurabilityStorage durability = slot.GetComponent<ItemComponentDurabilityStorage>();
                    if (durability != null)
                    {
                        // Tail hits also wear the tail rotor item at 1/50 of the curved damage.
                        durability.TriggerWear(slot, damage / 50f, collision.contacts[0].point, EMaterialType.Metal);
                    }
                }
            }
        }
        else if (localContact.y < 0.325f)
        {
            damage = SkidDamageCurve.Evaluate(damage);
        }
        else
        {
            damage = BodyDamageCurve.Evaluate(damage);
        }
        if (damage > 0f)
        {
            // Self damage goes through the DamageFalling effect.
            _refCache.Stats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.DamageFalling).AddValue(damage, _collisionDamageSourceData);
        }
    }

    /// <summary>
    /// A storage change while a driver sits in an unpowered helicopter retries powering, for
    /// example after fuel is added.
    /// </summary>
    private void StorageOnInvalidated(Inventory sender)
    {
        if (DriverSeat.HasPassenger() && !_powered)
        {
            ConsumeFuel();
        }
    }

    protected override void SendStateUpdate()
    {
    }

    public void SetHasEngine(bool hasEngine)
    {
        _hasEngine = hasEngine;
    }

    /// <summary>
    /// Gearbox presence is what enables the main rotor's lift and strikes.
    /// </summary>
    public void SetHasGearbox(bool hasGearbox)
    {
        _hasMainRotor = hasGearbox;
    }

    public void SetHasRockets(bool hasRockets)
    {
        _hasRockets = hasRockets;
    }

    public void SetSecondsPerFuel(float seconds)
    {
        _secondsPerFuel = seconds;
    }

    public void SetThrottleTorque(float torque)
    {
    }

    public void SetHasTailRotor(bool has)
    {
        _hasTailRotor = has;
    }

    public void SetGears(List<GearCache> gears)
    {
    }

    public ItemGeneratorAsset GetFuelItem()
    {
        return FuelItem;
    }

    /// <summary>
    /// Sets power directly, without burning fuel or broadcasting.
    /// </summary>
    public void SetPowered(bool powered)
    {
        _powered = powered;
    }

    /// <summary>
    /// Point 1.5 units along the vehicle's own up axis.
    /// </summary>
    public Vector3 GetCenterMassPosition()
    {
        return base.transform.position + base.transform.rotation * Vector3.up * 1.5f;
    }
}
