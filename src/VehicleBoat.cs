/*
 * Adds boat propulsion and fuel handling on top of the shared vehicle base. While powered and
 * awake, FixedUpdate pushes the hull at a force point only when the propeller is below the cached
 * water height, steering by rotating the thrust vector. A fuel timer drains only at high engine
 * RPM, and ConsumeFuel refills it from the vehicle's storage or cuts power. Power changes go to
 * other peers as a buffered UpdateStateClient call. Each physics step the driver's input and
 * quantized RPM are sent to the server as two bytes.
 */
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;
using uLink;

public class VehicleBoat : VehicleBase, IVehiclePowered
{
    private const float MAX_COLLISION_IMPULSE = 15f;

    public Vector3 ForceApplicationPoint;
    public float GlobalForceMultiplier;
    /// <summary>
    /// Fuel-duration setting on the boat; the fuel timer is refilled from _secondsPerFuel, which
    /// SetSecondsPerFuel sets.
    /// </summary>
    public float TimePerFuel = 60f;

    public float ImpulseDamageMuliplier = 0.001f;

    private bool _isFrozen;
    private EntityEffectSourceData _collisionDamageSourceData = new EntityEffectSourceData()
    {
        HasLocation = true,
        SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact",
    };

    private bool _lastUpdateTrigger;

    private float _normalizedEngineRPM;

    private bool _hasEngine;
    private bool _powered;
    /// <summary>
    /// Remaining fuel time in seconds; fuel is consumed once it drops below zero.
    /// </summary>
    private float _nextFuelConsumption;
    public ItemGeneratorAsset FuelItem;
    private float _secondsPerFuel;

    public Vector3 ForceVector;
    public Vector3 PropPosition;
    public KeyObject EngineSlotKey;
    public Vector3 TurnRotation;

    private bool _hasRockets;
    private bool _lastPrimaryTrigger;
    private InputControls _fallbackControls;

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _hasEngine = false;
        _isFrozen = false;
        _nextFuelConsumption = 0;
    }

    /// <summary>
    /// Adds the boat's own enter and exit handlers to each seat. The base class's handlers stay
    /// subscribed, so both run. Storage changes can restart the engine once fuel is added.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        int i;
        for (i = 0; i < _passengers.Length; i++)
        {
            _passengers[i].OnEnter += OnEnter;
            _passengers[i].PostOnExit += OnExit;
        }

        _refCache.Storage.Invalidated += StorageOnInvalidated;
        _fallbackControls = new InputControls { Forward = true };
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // RPM is normalized to 1 = 5000, so drain starts above 2000 RPM (0.4 normalized). Only
        // forward throttle (1.0) qualifies: it drains InverseLerp(0, 6000, 5000) ≈ 0.833 s per
        // second, so 60 s of fuel lasts about 72 s.
        if (_powered && _normalizedEngineRPM * 5000 > 2000)
        {
            _nextFuelConsumption -= Time.fixedDeltaTime *
                                    Mathf.InverseLerp(0, 6000, _normalizedEngineRPM * 5000);
        }

        if (_powered && _nextFuelConsumption < 0)
        {
            ConsumeFuel();
        }

        // Thrust code below needs both wakefulness and power; fuel accounting above runs whenever
        // powered.
        if (IsSleeping() || !_powered)
            return;

        var inputControls = DriverSeat.CurrentInput;
        
        

        // Thrust applies only while the propeller point is below the water surface. Otherwise RPM
        // falls to idle.
        if (_waterHeightCache > transform.TransformPoint(PropPosition).y)
        {  
            var rotatedForceVector = ForceVector;
        
            // Turning happens only when exactly one strafe key is held; holding both keeps thrust
            // straight.
            if (!inputControls.StrafeLeft || !inputControls.StrafeRight)
            {
                if (inputControls.StrafeRight)
                {
                    // Right turn rotates thrust by TurnRotation; left mirrors the yaw component.
                    rotatedForceVector = Quaternion.Euler(TurnRotation) *
                                         rotatedForceVector;
                }
                else if (inputControls.StrafeLeft)
                {
                    rotatedForceVector = Quaternion.Euler(
                            TurnRotation.x, -TurnRotation.y, TurnRotation.z) *
                        rotatedForceVector;
                }
            }

            if (inputControls.Forward)
            {
                // Forward thrust is an acceleration applied at the force point in world space, so
                // its offset from the centre of mass also produces torque.
                _rigidbody.AddForceAtPosition(transform.rotation * rotatedForceVector *
                                              GlobalForceMultiplier,
                    transform.TransformPoint(ForceApplicationPoint), ForceMode.Acceleration);
                _normalizedEngineRPM = 1f;
            }
            else if (inputControls.Backward)
            {
                // Reverse gives 20% of forward thrust and RPM 0.3 (1500 RPM), below the fuel-drain
                // threshold.
                _rigidbody.AddForceAtPosition(
                    transform.rotation * -rotatedForceVector *
                    GlobalForceMultiplier * 0.2f,
                    transform.TransformPoint(ForceApplicationPoint), ForceMode.Acceleration);
                _normalizedEngineRPM = 0.3f;
            }
            else
            {
                // Idle RPM value of 0.05 (250 RPM), which never drains fuel.
                _normalizedEngineRPM = MIN_GROUNDED_DRAG;
            }
        }
        else
        {
            _normalizedEngineRPM = MIN_GROUNDED_DRAG;
        }
    }

    /// <summary>
    /// A driver taking the seat tries to start the engine.
    /// </summary>
    private void OnEnter()
    {
        if (DriverSeat.HasPassenger())
        {
            ConsumeFuel();
        }
    }

    /// <summary>
    /// Power is cut when the driver seat is empty, and the new state is broadcast in either case.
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
    /// Power rules in order: no engine means unpowered; leftover fuel time restarts without using
    /// an item; otherwise one FuelItem is taken from storage.
    /// </summary>
    private void ConsumeFuel()
    {
        if (!IsKittedOut())
        {
            _powered = false;
            InvalidateServer();
            return;
        }

        // Restarting with time left on the timer uses no fuel item.
        if (!_powered && _nextFuelConsumption > 0)
        {
            _powered = true;
            InvalidateServer();
            return;
        }
        
        _powered = true;
        
        // A ConsumeItem result of 0 is treated as success, adding one fuel unit's seconds to the
        // timer.
        if (InventoryUtilities.ConsumeItem(_refCache.Storage, FuelItem , 1 ) == 0)
        {
            _nextFuelConsumption += _secondsPerFuel;
            _powered = true;
            InvalidateServer();
        }
        else if (_powered)
        {
            _powered = false;
            // When fuel runs out, Sprint is also set on the driver's current input before the
            // power state is broadcast.
            DriverSeat.CurrentInput.Sprint = true;
            InvalidateServer();
        }
    }

    public override bool IsKittedOut()
    {
        return _hasEngine;
    }

    /// <summary>
    /// Unlike the base version this is buffered, so peers that join later still receive the latest
    /// power and lights state.
    /// </summary>
    protected override void InvalidateServer()
    {
        RemoveRPCsByName("UpdateStateClient");
        this.RPC("UpdateStateClient", uLink.RPCMode.OthersBuffered, _powered, _lightsOn);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.contacts == null || collision.contacts.Length == 0)
        {
            return;
        }

        var velocityProvider = collision.transform.GetComponentByInterfaceInAncestors<IVelocityProvider>();
        
        var targetStats = collision.transform.GetComponentInAncestors<EntityStats>();

        if (velocityProvider != null)
        {
            
            Vector3 collisionVector = collision.relativeVelocity * -2f;
            collisionVector.y = 1f;

            if (IsEmpty() || !_powered)
            {
                if (collisionVector.sqrMagnitude > 15 * 15)
                {
                    collisionVector = collisionVector.normalized * MAX_COLLISION_IMPULSE;
                }
            }
        }
    }

    /// <summary>
    /// When storage changes while a driver is seated and the engine is off, the boat tries to
    /// start, for example after fuel is added.
    /// </summary>
    private void StorageOnInvalidated(Inventory sender)
    {
        if (DriverSeat.HasPassenger() && !_powered)
        {
            ConsumeFuel();
        }
    }

    /// <summary>
    /// Packs the driver's input into one byte and the RPM into another, then sends both unbuffered
    /// to the server.
    /// </summary>
    protected override void SendStateUpdate()
    {
        var bitStream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        int runningByte = 0;
        var controls = DriverSeat.CurrentInput;
        // 0 = none, 1 = forward, 2 = backward; forward wins if both are held.
        var mainAction = controls.Forward ? 1 : controls.Backward ? 2 : 0;
        var secondaryAction = runningByte <= 4 ? 0 : 1;
        var sprint = controls.Sprint ? 1 : 0;

        // 0 = left only, 2 = right only, 1 = neither or both.
        var isLeftStrafe = controls.StrafeLeft && !controls.StrafeRight ? 0 :
            (!controls.StrafeLeft && controls.StrafeRight ? 2 : 1);

        // Bit layout: strafe in bits 0-1, main action in bits 2-3, sprint in bit 4, secondary in
        // bit 5. Forward with right strafe and sprint gives 2 + 4 + 16 = 22.
        var dataByte = (byte)(isLeftStrafe + mainAction * 4 +
                       sprint * 16 + secondaryAction * 32);
        
        bitStream.Stream.WriteByte(dataByte);
        // Full forward RPM 5000 quantizes to 250, and idle 250 RPM to 131.
        bitStream.Stream.WriteByte(QuantizeRPM(_normalizedEngineRPM * 5000, 5000));
        RPCS("RPCStateUpdate", uLink.RPCMode.Server,
            false, bitStream, null);
    }

    protected byte QuantizeRPM(float rpm, float maxRpm = 200)
    {
        // Maps [-maxRpm, maxRpm] onto 0..250, with 0 RPM at 125; negative values add 1 before
        // truncation. With maxRpm 5000, an rpm of 250 gives 5250 / 10000 * 250 = 131.25, stored as
        // 131.
        return (byte)((Mathf.Clamp(rpm,-maxRpm, maxRpm)+maxRpm)/(maxRpm*2)*250 + (rpm < 0 ? 1 : 0));
    }

    public void SetHasEngine(bool hasEngine)
    {
        _hasEngine = hasEngine;
    }

    public void SetHasGearbox(bool hasGearbox)
    {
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
    }

    public void SetGears(List<GearCache> gears)
    {
    }
    
    public ItemGeneratorAsset GetFuelItem()
    {
        return FuelItem;
    }

    public void SetPowered(bool powered)
    {
        _powered = powered;
    }

    /// <summary>
    /// Point 1.5 units above the transform origin along the boat's local up axis.
    /// </summary>
    public Vector3 GetCenterMassPosition()
    {
        return transform.position + transform.rotation * Vector3.up * 1.5f;
    }
}
