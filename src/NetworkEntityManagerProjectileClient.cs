/*
 * Simulates a networked projectile on a client. Launch, called directly or from the RPCLaunch
 * message, sets position, velocity and source; Update then spends elapsed frame time in fixed Tick
 * steps. Each Tick applies gravity, sphere-casts along the step and, on a hit, moves to the hit
 * point, takes a new velocity from the impact behavior and continues for the unspent share of the
 * step. The owning client also sends a ClaimHit RPC for hitbox hits. OnNetInstantiate clears all
 * per-flight state so the object can be launched again.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using RPP = uLink.RPCMode;

public class NetworkEntityManagerProjectileClient : HurtMonoBehavior, IProjectile
{
    public Material DeniedMaterial;

    private Transform _transform;

    public float DampingAmount = 0.01f;
    public Vector3 GravityVector = new Vector3(0, -30, 0);

    private bool _hasLaunched = false;
    private bool _isOwner = false;
    private Vector3 _clientPosition = Vector3.zero;
    private Vector3 _clientVelocity = Vector3.zero;
    private IProjectileImpactBehavior _impactBehavior;
    private int _ticksSinceLaunch = 0;
    private float _timeAccumulator = 0f;
    private GameObject _sourceEntity = null;
    private GameObject _gameObject;

    public float TimeToLive = 4.0f;
    public float TimeStep = 0.016f;

    public float ArrowGlide;
    /// <summary>
    /// Keeps the TimeToLive value read in Awake, so OnNetInstantiate can restore it after a hit has
    /// set TimeToLive to 0.
    /// </summary>
    private float _maxLifeSpawn;

    private TrailRenderer _trail;
    private bool _trailEnabled = false;
    private MeshRenderer _mesh;

    /// <summary>
    /// Transforms already hit during this flight. Later casts skip them, so after the impact
    /// behavior returns a new velocity the projectile does not hit the same object again.
    /// </summary>
    private HashSet<Transform> _ignoreList = new HashSet<Transform>();

    private Vector3 _launchPosition;

    public void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;

        this._impactBehavior = this.GetComponentByInterface<IProjectileImpactBehavior>();

        _maxLifeSpawn = TimeToLive;
        _trail = this.GetComponentInChildren<TrailRenderer>();
        _mesh = this.GetComponentInChildren<MeshRenderer>();
    }

    public void OnNetInstantiate()
    {
        _sourceEntity = null;
        _isOwner = false;
        _clientPosition = Vector3.zero;
        _clientVelocity = Vector3.zero;

        TimeToLive = _maxLifeSpawn;
        _ticksSinceLaunch = 0;
        _timeAccumulator = 0f;

        _launchPosition = Vector3.zero;
   
        // The trail and mesh start hidden, and Tick turns both on once more than four steps have
        // run.
        _trailEnabled = false;
        if (_trail != null)
        {
            _trail.enabled = false;
        }
        if (_mesh != null)
        {
            _mesh.enabled = false;
        }

        _hasLaunched = false;

        _ignoreList.Clear();
    }

    public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0f) 
    {
        _launchPosition = fromPosition;
        _transform.position = _clientPosition = fromPosition;
        _clientVelocity = initialVelocity;
        _transform.rotation = initialRotation;
       
        gameObject.SetActive(true);

        _hasLaunched = true;
        // A late launch can start with time already owed, and the next Update then runs extra
        // steps to catch up.
        _timeAccumulator = initialTime;
        _ticksSinceLaunch = 0;
        _sourceEntity = source;
    }

    public void Update()
    {
        if(_hasLaunched == false)
            return;

        _timeAccumulator += Time.deltaTime;

        // Each pass runs one step of TimeStep and subtracts it, and the loop stops once the
        // balance is zero or less, so the overshoot carries into the next frame. For example, 0.04
        // s of frame time at a step of 0.016 runs three steps and leaves -0.008.
        while (_timeAccumulator > 0f)
        {
            Tick(TimeStep);
            _timeAccumulator -= TimeStep;
        }
    }

    public void Tick(float deltaTime)
    {
        _ticksSinceLaunch++;
        if (_trailEnabled == false && _ticksSinceLaunch > 4)
        {
            _trailEnabled = true;
            if (_trail != null)
            {
                _trail.enabled = true;
            }
            if (_mesh != null)
            {
                _mesh.enabled = true;
            }
        }

        //Do gravity with quake clip
        Vector3 gravity;
        // At a squared speed below 0.1, full gravity is used and LookRotation is not called on a
        // near-zero velocity. Otherwise Mathfx.QuakeClip receives gravity, the up axis of the
        // flight direction and ArrowGlide.
        if (_clientVelocity.sqrMagnitude < 0.1f)
        {
            gravity = GravityVector;
        }
        else
        {
            gravity = Mathfx.QuakeClip(GravityVector, Quaternion.LookRotation(_clientVelocity) * Vector3.up, ArrowGlide);
        }

        _clientVelocity += gravity * deltaTime;

        float blockedBy = 1f;
        // blockedBy is the fraction of this step still left to travel; each hit scales it down by
        // the share of the planned move not yet travelled.
        while (blockedBy > 0f)
        {
            float velMag = _clientVelocity.magnitude;
            Vector3 normalVel = ((1.0f / velMag) * _clientVelocity);

            float moveAmount = velMag * deltaTime * blockedBy;
            LayerMask hitMask = LayerMaskManager.WeaponHit;
            RaycastHit[] hitInfos = Physics.SphereCastAll(_transform.position, 0.05f, normalVel, moveAmount, hitMask);
            RaycastHit? closestHit = null;
            float closestDistance = float.MaxValue;

            HitboxIdentifier closestHitbox = null;

            for (int i = 0; i < hitInfos.Length; i++)
            {
                var hit = hitInfos[i];
                HitboxIdentifier hitbox = hit.collider.transform.GetComponent<HitboxIdentifier>();				
                // Hits on the source entity's own hierarchy, trigger colliders without a hitbox
                // and transforms already hit are skipped, and the nearest remaining hit is kept.
                if (_sourceEntity != null && hit.transform.IsChildOf(_sourceEntity.transform) || (hitbox == null && hit.collider.isTrigger) || _ignoreList.Contains(hit.transform))
                {
                    continue;
                }

                float hitDistance = hit.distance;
                if (hitDistance < closestDistance)
                {
                    closestHit = hit;
                    closestDistance = hitDistance;
                    closestHitbox = hitbox;
                }
            }

            float ignoreSelfCollidersAmount = 1f;

            if (closestHit != null)
            {
                if (_isOwner)
                {
                    if (closestHitbox != null)
                    {
                        // The claim is sent only by the owner and only for hitbox hits. The tick
                        // count sent is one less than the counter, because the counter was already
                        // advanced at the start of this step.
                        this.UnreliableRPC("ClaimHit", RPP.Server, closestHitbox.NetworkView.viewID, closestHitbox.Item, _ticksSinceLaunch - 1, 1, closestHit.Value.point, _launchPosition);
                    }
                }

                _clientPosition = closestHit.Value.point;
                SetDirection(_clientVelocity.normalized);
                _transform.position = _clientPosition;

                _clientVelocity = _impactBehavior.ImpactClient(new HitInfo(closestHit.Value), _clientVelocity, _sourceEntity);

                // For example, if the planned move is 2 m and the hit is at 0.5 m, blockedBy
                // becomes 1 × (1 − 0.25) = 0.75, so the next pass casts 75% of the step from the
                // hit point with the new velocity.
                blockedBy *= 1f - closestDistance / moveAmount;
                _ignoreList.Add(closestHit.Value.transform);
                
                TimeToLive = 0f;
            }
            else
            {
                _clientPosition += _clientVelocity* deltaTime * ignoreSelfCollidersAmount;
                SetDirection(normalVel);
                _transform.position = _clientPosition;

                // Damping removes DampingAmount × deltaTime of the velocity, and only on a pass
                // with no hit.
                _clientVelocity -= _clientVelocity * DampingAmount * deltaTime;
                break;
            }
        }
    }
    
    public IProjectileImpactBehavior GetImpactBehavior()
    {
        return _impactBehavior;
    }

    [uLink.RPC]
    private void RPCLaunch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, HNetworkViewID owner, uLink.NetworkMessageInfo info)
    {
        // If this client owns the projectile but has not launched it yet, it asks the server for a
        // resync instead of launching from the broadcast.
        if (_isOwner && _hasLaunched == false)
        {
            this.UnreliableRPC("ResyncBullets", RPP.Server);
            return;
        }
        
        if (_hasLaunched == false)
        {
            // A delay is passed on as initialTime only when it is over one second; a shorter delay
            // starts the flight from zero.
            double initialTime = (NetworkTime.serverTime - info.rawServerTimestamp > 1f) ? NetworkTime.serverTime - info.rawServerTimestamp : 0;
            // If the owner's view is not found, the projectile launches with no source entity, and
            // no hits are then skipped as self-hits.
            HNetworkView source = Singleton<HNetworkManager>.Instance.FindView(owner);
            GameObject ownerObject = null;
            if (source != null)
            {
                ownerObject = source.gameObject;
            }
            this.Launch(fromPosition, initialRotation, initialVelocity, ownerObject, false, (float)initialTime);
        }
        
    }

    [uLink.RPC]
    private void RPCDenied()
    {
        if (DeniedMaterial != null)
        {
        }
    }

    private void SetDirection(Vector3 direction)
    {
    }


    public GameObject GetGameObject()
    {
        return _gameObject;
    }

    /// <summary>
    /// This is the only place that sets _isOwner true, which lets Tick send ClaimHit.
    /// OnNetInstantiate sets it back to false.
    /// </summary>
    public void SetData(bool isOwner, GameObject source)
    {
        _isOwner = isOwner;
        _sourceEntity = source;
    }
}
