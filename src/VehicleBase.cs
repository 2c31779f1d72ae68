/*
 * Runs the shared physics and occupancy logic for vehicles built on Unity rigidbodies. Each
 * FixedUpdate toggles the lights on a driver Reload press and tracks whether the vehicle has been
 * slow and empty long enough to sleep. While awake it applies water drag and buoyancy from the
 * highest overlapping water surface, then calls the subclass's SendStateUpdate. Seat enter and
 * exit events switch the rigidbody between a fixed box inertia tensor with a set centre of mass
 * (occupied) and Unity's computed values (empty). Water colliders report overlaps through
 * AddWaterCollider and RemoveWaterCollider, which refresh the cached surface height.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;
using uLink;

public abstract class VehicleBase : RefTrackedBehavior<VehicleBase>, IVehicle,
    IBuoyancyObject
{
    /// <summary>
    /// Seat whose CurrentInput drives the lights toggle and whose occupant HasDriver and GetDriver
    /// report; it is also passed to the Inventory pickup notification in Awake.
    /// </summary>
    public VehiclePassenger DriverSeat;
    protected const float MIN_GROUNDED_DRAG = 0.05f;
    protected const float MAX_GROUNDED_DRAG = 0.6f;
    private const float MAX_DEPENETRATION_SPEED = 0.5f;

    protected VehiclePassenger[] _passengers;

    protected Rigidbody _rigidbody;
    protected EntityReferenceCache _refCache;

    [SerializeField]
    protected Vector3 _inertiaTensorOverrideSize;

    [SerializeField]
    protected Vector3 _centerOfMass;

    /// <summary>
    /// Last health fraction sent to other peers; reset to -1 on instantiate.
    /// </summary>
    private float _lastNormalizedHealth;
    /// <summary>
    /// Seconds spent continuously below 1 m/s; sleep is allowed after more than 2 seconds of this
    /// while empty.
    /// </summary>
    protected float _timeAtRest;
    protected bool _isSleeping;
    public Action OnSleep;

    private bool _lastReloadInput;
    protected bool _lightsOn;

    /// <summary>
    /// Highest surface height among the overlapped water colliders, or float.MinValue when there
    /// are none, which makes the submerge fraction 0.
    /// </summary>
    protected float _waterHeightCache;
    private readonly HashSet<WaterCollider> _insideWaterColliders = new HashSet<WaterCollider>();

    public float SubmergedRadius = 3.0f;
    public Vector3 SubmergeCenterOffset = Vector3.zero;
    /// <summary>
    /// Fraction of gravity left acting while submerged: 0.2 means buoyancy cancels 80% of gravity.
    /// </summary>
    public readonly float SubmergedGravityPercent = 0.2f;
    public readonly float WaterFriction = 5.0f;

    public bool SelfSimulateWater = true;

    private NetworkCullCellTrackerServerOwned _cullingObject;

    /// <summary>
    /// Resets per-instance state on network instantiation. _isSleeping is cleared first so that
    /// SetSleepState(true) sees a change and fires OnSleep, which puts the rigidbody to sleep;
    /// velocities are then zeroed and the body is woken, leaving it awake and at rest.
    /// </summary>
    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _timeAtRest = 0;
        _isSleeping = false;
        SetSleepState(true);
        _lastReloadInput = false;
        _rigidbody.isKinematic = false;
        _rigidbody.angularVelocity = Vector3.zero;
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.WakeUp();
        _lightsOn = false;
        _lastReloadInput = false;
        _rigidbody.maxAngularVelocity = 500;
        _lastNormalizedHealth = -1;
        _insideWaterColliders.Clear();
        // With no water colliders recorded, the cache starts at float.MinValue so no water forces
        // apply.
        _waterHeightCache = float.MinValue;
    }

    /// <summary>
    /// Subscribes to every child seat's enter and exit events, so rigidbody overrides follow
    /// occupancy, and registers SleepRigidbody on OnSleep.
    /// </summary>
    protected virtual void Awake()
    {
        _passengers = GetComponentsInChildren<VehiclePassenger>();
        for (int i = 0; i < _passengers.Length; i++)
        {
            _passengers[i].OnEnter += OnEnter;
            _passengers[i].PostOnExit += OnExit;
        }

        _rigidbody = GetComponent<Rigidbody>();
        _refCache = GetComponent<EntityReferenceCache>();
        _cullingObject = GetComponent<NetworkCullCellTrackerServerOwned>();
        OnSleep += SleepRigidbody;
        GetComponent<Inventory>().NotifyDriverOnPickup(DriverSeat);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Keeps collision pushback gentle: overlapping colliders are separated at no more than 0.5
        // m/s.
        _rigidbody.maxDepenetrationVelocity = MAX_DEPENETRATION_SPEED;
    }

    /// <summary>
    /// Clears earlier UpdateStateClient calls of this name, then sends the current lights state to
    /// the other peers.
    /// </summary>
    protected virtual void InvalidateServer()
    {
        RemoveRPCsByName("UpdateStateClient");
        this.RPC("UpdateStateClient", uLink.RPCMode.Others, true, _lightsOn);
    }

    /// <summary>
    /// Sends health as a byte on a 0 to 255 scale: a fraction of 0.5 becomes (byte)127.5 = 127.
    /// </summary>
    public void InvalidateNormalizedHealth()
    {
        float normalizedHealth = GetNormalizedHealth();
        RemoveRPCsByName("RPCSetNormalizedHealth");
        this.RPC("RPCSetNormalizedHealth", uLink.RPCMode.Others, (byte)(normalizedHealth * (float)byte.MaxValue));
        _lastNormalizedHealth = normalizedHealth;
    }

    private void OnEnter()
    {
        SetRigidbodyOverrides();
        _timeAtRest = 0f;
    }

    private void OnExit()
    {
        if (IsEmpty())
        {
            SetRealRigidbody();
        }
    }
    

    /// <summary>
    /// Input and sleep are handled before the early return, so a sleeping vehicle still toggles its
    /// lights; water forces and state updates only run while awake.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        // Rising-edge check: the lights toggle once per Reload press, not on every physics step
        // while it is held.
        if (!_lastReloadInput && DriverSeat.CurrentInput.Reload)
        {
            _lightsOn = !_lightsOn;
            InvalidateServer();
        }

        _lastReloadInput = DriverSeat.CurrentInput.Reload;

        UpdateSleepState();
        if (_isSleeping)
        {
            return;
        }

        if (SelfSimulateWater)
        {
            var waterLevel = _waterHeightCache;
            // Height of the submerge sphere centre, with the offset rotated with the vehicle.
            var submergeCenterHeight = (transform.position + transform.rotation * SubmergeCenterOffset).y;
            // Submerged fraction across the sphere's vertical span. For example, with radius 3 and
            // centre at y = 10, water at y = 10 gives 0.5, water at 13 or above gives 1, and water
            // at 7 or below gives 0.
            var submergePercent = Mathf.InverseLerp(submergeCenterHeight - SubmergedRadius, submergeCenterHeight + SubmergedRadius,
                waterLevel);
            if (submergePercent > 0)
            {
                ApplyWaterFriction(Time.fixedDeltaTime * submergePercent);
                // The upward velocity change is not scaled by submergePercent: any submersion
                // cancels 80% of gravity each step, while drag grows with depth.
                _rigidbody.AddForce(
                    -Physics.gravity * (1f - SubmergedGravityPercent) * Time.fixedDeltaTime,
                    ForceMode.VelocityChange);
                // Above 70% submersion every seat is told to kick its passenger.
                if (submergePercent > 0.7f)
                {
                    KickPassengersServer();
                }
            }
        }

        SendStateUpdate();
    }

    

    /// <summary>
    /// Reads current and maximum health from the health fluid effect and clamps their ratio to
    /// 0..1.
    /// </summary>
    private float GetNormalizedHealth()
    {
        var healthAsset = Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Health;
        IEntityFluidEffect healthFluidEffect = _refCache.Stats.GetFluidEffect( healthAsset );
        float health = healthFluidEffect.GetValue(true);
        float maxHealth = healthFluidEffect.GetMaxValue();
        return Mathf.Clamp01( health / maxHealth );
    }

    /// <summary>
    /// Sleep begins only on the transition into sleep, so OnSleep fires once. Sleep ends as soon as
    /// speed reaches 1 m/s or someone is seated, because the timer resets or IsEmpty fails.
    /// </summary>
    private void UpdateSleepState()
    {
        var wasSleeping = _isSleeping;
        // Squared speed below 1 means speed below 1 m/s, which avoids a square root.
        _timeAtRest = GetVelocity().sqrMagnitude < 1
            ? _timeAtRest + Time.fixedDeltaTime
            : 0;
        _isSleeping = _timeAtRest > 2 && IsEmpty();
        if ( _isSleeping && !wasSleeping )
        {
            DelegateExtensions.SafeInvoke( OnSleep );
        }
    }

    /// <summary>
    /// Forces the sleep state. Going to sleep fires OnSleep, and waking calls Rigidbody.WakeUp
    /// directly; nothing happens if the state is unchanged.
    /// </summary>
    public void SetSleepState(bool sleep)
    {
        if (_isSleeping != sleep)
        {
            if (sleep)
            {
                _isSleeping = true;
                DelegateExtensions.SafeInvoke(OnSleep);
            }
            else
            {
                _isSleeping = false;
                WakeRigidbody();
            }
        }
    }


    private void SleepRigidbody()
    {
        _rigidbody.Sleep();
    }

    private void WakeRigidbody()
    {
        _rigidbody.WakeUp();
    }

    public bool HasDriver()
    {
        return DriverSeat.Passenger != null;
    }

    public GameObject GetDriver()
    {
        return DriverSeat.Passenger;
    }

    /// <summary>
    /// True only when no seat holds a passenger; a vehicle with no seats counts as empty.
    /// </summary>
    public bool IsEmpty()
    {
        for (int i = 0; i < _passengers.Length ; i++)
        {
            if (_passengers[i].Passenger != null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Asks each seat to empty itself, optionally killing the occupant and dropping their items
    /// into deathDropStorage.
    /// </summary>
    public void EnsureEmpty(bool killPassengers = false, Inventory deathDropStorage = null)
    {
        for (int i = 0; i < _passengers.Length; i++)
        {
            _passengers[i].EnsureEmpty(killPassengers, deathDropStorage);
        }
    }

    public void KickPassengersServer()
    {
        for (int i = 0; i < _passengers.Length; i++)
        {
            _passengers[i].KickPassengerServer();
        }
    }

    public bool IsSleeping()
    {
        return _isSleeping;
    }

    public virtual bool IsKittedOut()
    {
        return true;
    }

    /// <summary>
    /// The override inertia tensor is derived from mass, so after any mass change the current
    /// occupancy mode is reapplied to keep the tensor in step.
    /// </summary>
    public void SetMass(float mass)
    {
        float currentMass = _rigidbody.mass;
        if (!Mathf.Approximately(mass, currentMass))
        {
            _rigidbody.mass = mass;
        }
        if (IsEmpty())
            SetRealRigidbody();
        else
            SetRigidbodyOverrides();
    }

    /// <summary>
    /// Occupied mode: fixed centre of mass, depenetration limit and box inertia tensor.
    /// </summary>
    [ContextMenu("Force Rigidbody Overrides")]
    protected void SetRigidbodyOverrides()
    {
        _rigidbody.centerOfMass = _centerOfMass;
        _rigidbody.maxDepenetrationVelocity = MAX_DEPENETRATION_SPEED;
        SetInertiaTensor();
    }

    [ContextMenu("Force SetInertiaTensor()")]
    protected void SetInertiaTensor()
    {
        // Unit-mass box tensor scaled by the current mass, so doubling the mass doubles the
        // tensor.
        var tensor = PhysicsHelpers.GetUnscaledInertiaTensorForBox( _inertiaTensorOverrideSize );
        _rigidbody.inertiaTensor = tensor * _rigidbody.mass;
        _rigidbody.inertiaTensorRotation = Quaternion.identity;
    }

    /// <summary>
    /// Empty mode: Unity recomputes the centre of mass and inertia tensor from the colliders.
    /// </summary>
    [ContextMenu("Force Real Rigidbody")]
    protected virtual void SetRealRigidbody()
    {
        _rigidbody.ResetCenterOfMass();
        _rigidbody.ResetInertiaTensor();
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
        return _passengers;
    }

    /// <summary>
    /// The set ignores duplicate adds; the cached height is recomputed after every change.
    /// </summary>
    public void AddWaterCollider(WaterCollider newCollider)
    {
        _insideWaterColliders.Add(newCollider);
        _waterHeightCache = CalculateWaterMaxHeight();
    }

    public void RemoveWaterCollider(WaterCollider newCollider)
    {
        _insideWaterColliders.Remove(newCollider);
        _waterHeightCache = CalculateWaterMaxHeight();
    }

    

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public float GetWaterMaxHeight()
    {
        return _waterHeightCache;
    }

    /// <summary>
    /// Takes the highest world-space surface among the overlapped colliders; an empty set yields
    /// float.MinValue.
    /// </summary>
    public float CalculateWaterMaxHeight()
    {
        var enumerator = _insideWaterColliders.GetEnumerator();
        float waterMaxHeight = float.MinValue;
        while (enumerator.MoveNext())
        {
            waterMaxHeight = Mathf.Max(waterMaxHeight, enumerator.Current.GetWorldSpaceSurfaceHeight());
        }
        return waterMaxHeight;
    }

    /// <summary>
    /// Reduces speed in proportion to itself over the given time, scaling the velocity vector
    /// without changing its direction.
    /// </summary>
    private void ApplyWaterFriction(float time)
    {
        Vector3 dragVelocity = _rigidbody.velocity;
        var speed = dragVelocity.magnitude;
        var speedLoss = 0f;
        var drag = speed;
        // Loss equals speed * WaterFriction * time. With a 0.02 s step at half submersion, time is
        // 0.01 and the loss is 5% of speed.
        speedLoss += drag * WaterFriction * time;
        var newMagnitude = speed - speedLoss;
        if (newMagnitude < 0.0f)
        {
            newMagnitude = 0.0f;
        }
        // Converts the new speed into a scale factor. At zero speed this is 0/0, which produces
        // NaN, and the check below then leaves the velocity untouched.
        newMagnitude /= speed;
        dragVelocity *= newMagnitude;
        if (dragVelocity.IsNan())
        {
            return;
        }
        _rigidbody.velocity = dragVelocity;
    }

    protected abstract void SendStateUpdate();
}
