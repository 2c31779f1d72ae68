/*
 * Decides what happens to a vehicle's occupants in a crash. Seat enter and exit events keep a
 * passenger-to-seat map, a per-seat crashed flag and the time the vehicle was first boarded, and
 * start or stop each seat's crash watchers. Crashing a passenger spawns a networked crash vehicle
 * at the spawn point or attached body, moves the passenger into it with the vehicle's velocity,
 * and tells all peers to enter it. A raycast check kills the passenger instead when the spawn
 * point is blocked from the vehicle. A full crash marks the vehicle as crashing and hands off to
 * the grounded vehicle's Crash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public class VehicleCrashManager : HurtMonoBehavior
{
    public NetworkInstantiateConfig CrashVehicle;
    public Vector3 CrashVehicleSpawnPoint = new Vector3(0, 0.518f, -0.205f);
    public float CrashImmunityTimer = 1.5f;

    public Vector3 LineOfSightCheckOffset;

    private IVehicle _vehicle;
    private IVehicleGrounded _vehicleGrounded;
    private VehiclePassenger[] _passengers;
    /// <summary>
    /// Keyed by the occupant GameObject, so crash calls can find the seat from the passenger alone.
    /// </summary>
    private Dictionary<GameObject, VehiclePassenger> _seatLookup;
    private bool _vehicleCrashing;
    /// <summary>
    /// Time the vehicle was last boarded while empty. Starting at float.MaxValue makes IsImmune
    /// true before anyone has entered.
    /// </summary>
    private float _entryTime = float.MaxValue;
    private AttachedBodyCrash _attachedBody;
    /// <summary>
    /// Set once a seat's occupant has crashed, so the same seat is not crashed twice; cleared when
    /// someone enters it.
    /// </summary>
    private Dictionary<VehiclePassenger, bool> _crashStatusLookup = new Dictionary<VehiclePassenger, bool>();
    private Dictionary<VehiclePassenger, IVehicleCrash[]> _crashComponentLookup = new Dictionary<VehiclePassenger, IVehicleCrash[]>();
    private bool _isEmpty = true;

    private void Awake()
    {
        _vehicle = GetComponent<IVehicle>();
        _vehicleGrounded = GetComponent<IVehicleGrounded>();
        _passengers = GetComponentsInChildren<VehiclePassenger>();
        for (int i = 0; i < _passengers.Length; i++)
        {
            var thisPassenger = _passengers[i];
            // The loop variable is copied into a local so each lambda keeps its own seat.
            thisPassenger.PostOnEnter += (() => OnVehicleEnter(thisPassenger));
            thisPassenger.PostOnExit += (() => OnVehicleExit(thisPassenger));
            var crashComponents = thisPassenger.GetComponents<IVehicleCrash>();
            _crashComponentLookup.Add(thisPassenger, crashComponents);
            _crashStatusLookup.Add(thisPassenger, false);
        }
        _seatLookup = new Dictionary<GameObject, VehiclePassenger>(_passengers.Length);
        _attachedBody = GetComponent<AttachedBodyCrash>();
    }

    private void OnVehicleEnter(VehiclePassenger seat)
    {
        // Boarding cancels any crash in progress on the vehicle.
        StopCrash();
        // Only the first passenger into an empty vehicle starts the immunity window; later
        // passengers don't extend it.
        if (_isEmpty)
            _entryTime = Time.time;
        _isEmpty = false;
        _seatLookup.Add(seat.Passenger, seat);
        _crashStatusLookup[seat] = false;
        IVehicleCrash[] crashComponents;
        if (_crashComponentLookup.TryGetValue(seat, out crashComponents))
        {
            for (int i = 0; i < crashComponents.Length; i++)
            {
                crashComponents[i].StartWatching();
            }
        }
    }

    private void OnVehicleExit(VehiclePassenger seat)
    {
        // Removes by LastPassenger because the seat has already been vacated when PostOnExit
        // fires.
        _seatLookup.Remove(seat.LastPassenger);
        if (_seatLookup.Count == 0)
            _isEmpty = true;
        IVehicleCrash[] crashComponents;
        if (_crashComponentLookup.TryGetValue(seat, out crashComponents))
        {
            for (int i = 0; i < crashComponents.Length; i++)
            {
                crashComponents[i].StopWatching();
            }
        }
    }

    


    private void StopCrash()
    {
        _vehicleCrashing = false;
        _vehicleGrounded.StopCrash();
    }

    [ContextMenu("force crash all")]
    public void ForceCrashAll()
    {
        CrashAll(Vector3.zero);
    }

    [ContextMenu("test single crash")]
    public void TestSingleCrash()
    {
        var attachedBody = GetComponent<AttachedBodyCrash>();
        if (attachedBody != null)
        {
            attachedBody.StopWatching();
        }
        var seat = GetComponent<VehiclePassenger>();
        if (seat != null)
        {
            SingleCrash(seat.Passenger, false);
        }
        
    }

    /// <summary>
    /// Skipped while a crash is already running or within the immunity window. Otherwise every
    /// occupied seat is handled, and the vehicle is marked crashed even if all passengers were
    /// killed.
    /// </summary>
    public void CrashAll(Vector3 additionalVelocity)
    {
        if (_vehicleCrashing || IsImmune())
        {
            return;
        }

        // One line-of-sight check decides for all seats: either each passenger gets a crash
        // vehicle or each is killed.
        var isSafeSpawn = IsSafeSpawn();
        for (int i = 0; i < _passengers.Length; i++)
        {
            var seat = _passengers[i];
            if (seat.Passenger == null)
            {
                continue;
            }

            if (isSafeSpawn)
            {
                DoCrash(seat.Passenger, additionalVelocity);
            }
            else
            {
                KillPassenger(seat.Passenger);
            }
        }

        FinalizeFullCrash();
    }

    /// <summary>
    /// The passenger must be in _seatLookup, which the indexer below requires.
    /// </summary>
    private void DoCrash(GameObject passenger ,Vector3 additionalVelocity)
    {
        // The vehicle's velocity is read before spawning, so the crash vehicle carries it plus the
        // extra velocity.
        var initialVelocity = _vehicle.GetVelocity();
        var crashed = SpawnCrashVehicle();
        var refCache = EntityReferenceCache.GetByTransform( passenger.transform );
        _seatLookup[passenger].BeginExit();
        refCache.Motor.InitiateExitVehicle(crashed.transform.position);
        // If the crash vehicle refuses the passenger, it stays spawned without a velocity change
        // or EnterVehicle call.
        if (!crashed.GetComponent<VehiclePassenger>().SetPassenger(passenger))
            return;
        crashed.GetComponent<Rigidbody>().velocity = initialVelocity + additionalVelocity;
        refCache.RPC("EnterVehicle", uLink.RPCMode.All, crashed.HNetworkView().viewID);
    }

    public void SingleCrash(GameObject passenger, bool bypassImmunity = false)
    {
        SingleCrash(passenger, Vector3.zero, bypassImmunity);
    }

    /// <summary>
    /// Ignores null or unseated passengers. Without the bypass, immunity, an earlier crash of that
    /// seat, or a blocked spawn point stop it, and a blocked spawn kills the passenger.
    /// </summary>
    public void SingleCrash(GameObject passenger, Vector3 relativeVelocity, bool bypassImmunity = false)
    {
        if (passenger == null)
            return;
        VehiclePassenger seat;
        if (!_seatLookup.TryGetValue(passenger, out seat))
            return;
        if (!bypassImmunity)
        {
            if (IsImmune() || _crashStatusLookup[_seatLookup[passenger]])
            {
                return;
            }
        }
        if (!bypassImmunity && !IsSafeSpawn())
        {
            Debug.LogWarning("trying to spawn crash vehicle in illegal position, killing player");
            KillPassenger(passenger);
            return;
        }
        _crashStatusLookup[_seatLookup[passenger]] = true;
        DoCrash(passenger, relativeVelocity);
    }

    /// <summary>
    /// Requires the passenger to be seated, since the dictionary indexer throws for unknown keys.
    /// Unlike SingleCrash, it skips immunity and line-of-sight checks.
    /// </summary>
    public void BailCrash(GameObject passenger)
    {
        if (_crashStatusLookup[_seatLookup[passenger]])
        {
            return;
        }
       
        _crashStatusLookup[_seatLookup[passenger]] = true;
        var initialVelocity = _vehicle.GetVelocity();
        var entityManager = NetworkEntityManagerBase.GetByTransform(passenger.transform );
        // The crash vehicle spawns at the passenger's own position and rotation instead of the
        // spawn point.
        var crash = Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, CrashVehicle, passenger.transform.position, passenger.transform.rotation,GameManager.GetSceneTime(),UInt16.MaxValue,false);
        if (!crash.GetComponent<VehiclePassenger>().SetPassenger(passenger))
            return;
        crash.GetComponent<Rigidbody>().velocity = initialVelocity;
        entityManager.RPC("EnterVehicle", uLink.RPCMode.All, crash.HNetworkView().viewID);
        // If the last passenger has bailed, the whole vehicle is marked crashed.
        if (_vehicle.IsEmpty())
        {
            FinalizeFullCrash();
        }
    }

    private void FinalizeFullCrash()
    {
        _vehicleCrashing = true;
        _vehicleGrounded.Crash();
    }

    /// <summary>
    /// True from boarding until CrashImmunityTimer seconds later: boarded at t = 10 with the
    /// default 1.5 gives immunity through t = 11.5.
    /// </summary>
    public bool IsImmune()
    {
        return CrashImmunityTimer >= Time.time - _entryTime;
    }

    /// <summary>
    /// Safe only if nothing on the terrain, construction or machine layers lies between the vehicle
    /// check point and the crash spawn point.
    /// </summary>
    private bool IsSafeSpawn()
    {

        bool isAttached = _attachedBody != null;
        // Without an attached body, the target is the spawn point raised 0.73 units along the
        // vehicle's up axis.
        var crashPosition = !isAttached ? transform.position + transform.rotation * CrashVehicleSpawnPoint + transform.rotation * Vector3.up * 0.73f : _attachedBody.GetAttachedBodyCenter();
        var vehiclePosition = transform.TransformPoint(LineOfSightCheckOffset);

        LayerMask mask = LayerMaskManager.TerrainConstructionsMachines;
        var hitInfo = new RaycastHit();

        var distance = (crashPosition - vehiclePosition).magnitude;
        bool hit = Physics.Raycast(vehiclePosition, crashPosition - vehiclePosition, out hitInfo, distance, mask, QueryTriggerInteraction.Ignore);
        // A second ray is cast in reverse because a ray that starts inside a collider does not
        // report it, so blocking surfaces facing either end are caught.
        if (!hit)
            hit = Physics.Raycast(crashPosition, vehiclePosition - crashPosition, out hitInfo, distance, mask, QueryTriggerInteraction.Ignore);
        return !hit;
    }

    private GameObject SpawnCrashVehicle()
    {
        // Uses the attached body's pose if one exists; otherwise the spawn point relative to the
        // vehicle.
        Vector3 spawnPos = !(_attachedBody != null) ? transform.TransformPoint(CrashVehicleSpawnPoint) : _attachedBody.AttachedBody.position;
        Quaternion rot = !(_attachedBody != null) ? transform.rotation : _attachedBody.AttachedBody.rotation;
        return Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, CrashVehicle, spawnPos, rot,GameManager.GetSceneTime(),UInt16.MaxValue,false);
    }

    private void KillPassenger(GameObject passenger)
    {
        EntityReferenceCache refCache = EntityReferenceCache.GetByTransform(passenger.transform);
        if ( refCache != null )
        {
            // Kills the passenger with an overwhelming damage value recorded as fall damage;
            // passengers without a reference cache are left alone.
            refCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Damage ).AddValue(100000000f, EntityEffectSourceData.FallDamage, true);
        }
    }

}
