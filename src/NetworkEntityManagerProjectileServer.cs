/*
 * Runs the authoritative server flight of a networked projectile. Launch sends RPCLaunch to the
 * other peers, makes entities within AudibleRange perceive the shooter, and starts the flight;
 * Update then runs fixed Tick steps while lifetime remains. Each Tick counts down TimeToLive and
 * destroys the network object once it falls below zero. It then applies gravity, sphere-casts one
 * step ahead, and either moves to the nearest accepted hit and hands it to the impact behavior or
 * moves freely. A hitbox hit is applied here only when the shooter is the server's own view.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using RPP = uLink.RPCMode;

public class NetworkEntityManagerProjectileServer : HurtMonoBehavior
{

    private GameObject _sourceEntity = null;
    private Transform _transform;

    public float DampingAmount = 0.01f;
    public Vector3 GravityVector = new Vector3(0,-30,0);
    

    public float TimeToLive = 10.0f;
    public float TimeStep = 0.016f;

    private Vector3 _currentVelocity;
    private bool _hasLaunched = false;
    private IProjectileImpactBehavior _impactBehavior;
    private float _maxLifeSpan;
    private int _ticksSinceLaunch = 0;
    private float _timeAccumulator = 0f;
    private int _preClaimedTargetHitTime;
    /// <summary>
    /// This is true when the shooter's view is not the server's own. In that case Tick does not
    /// impact on a hitbox hit and moves on past it.
    /// </summary>
    private bool _requireHitClaim = true;

    public bool LongLivingProjectile = false;

    public float ArrowGlide;

    /// <summary>
    /// Colliders already impacted during this flight; later casts skip them.
    /// </summary>
    private HashSet<Collider> _ignoredColliders;

    public float AudibleRange = 100f;

    public void Awake()
    {
        this._ignoredColliders = new HashSet<Collider>();
        this._impactBehavior = this.GetComponentByInterface<IProjectileImpactBehavior>();
        
        _transform = transform;
        _maxLifeSpan = TimeToLive;
    }

    protected void OnNetInstantiate()
    {
        _sourceEntity = null;
        _currentVelocity = Vector3.zero;
        _hasLaunched = false;
        TimeToLive = _maxLifeSpan;
        _ticksSinceLaunch = 0;
        _timeAccumulator = 0f;
        _requireHitClaim = true;

        this._ignoredColliders.Clear();
    }

    public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0f)
    {
        if (this.LongLivingProjectile)
        {
            // A long-living projectile uses a reliable buffered RPC, so peers that connect later
            // still receive the launch. Other projectiles use an unreliable send that reaches
            // current peers only.
            this.RPC("RPCLaunch", RPP.OthersBuffered, fromPosition, initialRotation, initialVelocity, source.HNetworkView().networkView.viewID);
        }
        else
        {
            this.UnreliableRPC("RPCLaunch", RPP.Others, fromPosition, initialRotation, initialVelocity, source.HNetworkView().networkView.viewID);
        }

        var entities = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(fromPosition, AudibleRange);

        for (var i = 0; i < entities.Count; i++)
        {    
            var perception = entities[i].ReferenceCache.Perception;
            if (perception != null)
            {
                perception.ForcePercieve(source);
            }
        }


        _requireHitClaim = !source.HNetworkView().isMine;

        this._sourceEntity = source;
        this._transform.position = fromPosition;
        this._currentVelocity = initialVelocity;
        this._transform.rotation = initialRotation;
        this.gameObject.SetActive(true);
        this._hasLaunched = true;
        this._ticksSinceLaunch = 0;
    }

    public IProjectileImpactBehavior GetImpactBehavior()
    {
        return _impactBehavior;
    }

    public void Update()
    {
        if(_hasLaunched == false)
            return;

        _timeAccumulator += Time.deltaTime;

        // Unlike the client loop, this one also stops once TimeToLive is negative, so no steps run
        // after the Tick that destroyed the object.
        while (_timeAccumulator > 0f && TimeToLive >= 0f)
        {
            Tick(TimeStep);
            _timeAccumulator -= TimeStep;
        }
    }


    private void Rewind(float deltaTime)
    {
        _transform.position -= _currentVelocity * deltaTime;
        this.TimeToLive -= deltaTime;
        _currentVelocity -= GravityVector * deltaTime;

        _ticksSinceLaunch -= 1;
    }

    private void Tick(float deltaTime)
    {
        _ticksSinceLaunch++;
        
        this.TimeToLive -= deltaTime;

        if (this.TimeToLive < 0f)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(this.networkView);
            return;
        }
        
        Vector3 gravity;
        if (_currentVelocity.sqrMagnitude < 0.1f)
        {
            gravity = GravityVector;
        }
        else
        {
            gravity = Mathfx.QuakeClip(GravityVector, Quaternion.LookRotation(_currentVelocity) * Vector3.up, ArrowGlide);
        }

        _currentVelocity += gravity * deltaTime;


        var hitMask = LayerMaskManager.WeaponHitServer;
        RaycastHit[] hitInfos = null;

        // The cast radius here is 0.1, twice the 0.05 used on the client.
        hitInfos = Physics.SphereCastAll(_transform.position, 0.1f, _currentVelocity.normalized, _currentVelocity.magnitude * deltaTime, (int)hitMask);

        RaycastHit? closestHit = null;
        double closestDistance = double.MaxValue;

        for (var i = 0; i < hitInfos.Length; i++)
        {            

            if (this._ignoredColliders.Contains(hitInfos[i].collider))
            {
                continue;
            }

            var hitbox = RefTrackedBehavior<HitboxIdentifier>.GetByTransform(hitInfos[i].transform);

	        // Self-hits on the shooter's hierarchy are skipped only for the first second of
	        // flight, while the tick count is below 1 / TimeStep (62.5 at 0.016 s). Trigger
	        // colliders without a hitbox are always skipped.
	        if (_sourceEntity != null && hitInfos[i].transform.IsChildOf(_sourceEntity.transform) && _ticksSinceLaunch < (1f / TimeStep) || (hitbox == null && hitInfos[i].collider.isTrigger))
	        {
				continue;
			}

            if(hitInfos[i].distance < closestDistance)
            {
                closestHit = hitInfos[i];
                closestDistance = hitInfos[i].distance;
            }
        }

        // Damping is applied on every step, before the move and whether or not there is a hit.
        _currentVelocity -= _currentVelocity * DampingAmount * deltaTime;

        // The projectile impacts unless the hit is a hitbox and a client claim is required.
        if (closestHit != null && (closestHit.Value.transform.GetComponent<HitboxIdentifier>() != null && _requireHitClaim) == false)
        {
            this._transform.position = closestHit.Value.point;
            this._ignoredColliders.Add(closestHit.Value.collider);

            TriggerImpact(new HitInfo(closestHit.Value), Vector3.zero, EHitboxItem.None);
        }
        else
        {
            this._transform.position += this._currentVelocity * deltaTime;
        }

    }

    

    private void TriggerImpact(HitInfo hitinfo, Vector3 nowOffset, EHitboxItem hitbox)
    {
        // With lifetime set to zero, the next Tick takes it below zero and destroys the network
        // object, so an impact ends the flight one step later.
        TimeToLive = 0f;

        hitinfo.HitBox = hitbox;

        var newVelocity = _impactBehavior.ImpactServer(hitinfo, _currentVelocity, _sourceEntity, 0);
        _currentVelocity = newVelocity;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void SetData(bool isOwner, GameObject source)
    {
        this._sourceEntity = source;
    }
}
