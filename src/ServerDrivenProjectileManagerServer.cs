using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Contains the classes for a bullet that is driven by the server.
///
/// Lives on the server and is responsible for triggering the ImpactBehaviors
///
/// </summary>
public class ServerDrivenProjectileManagerServer : HurtMonoBehavior
{
	public float TimeToLive = 4.0f;
	public float TimeStep = .016f;
    public BulletProjectilePhysics Physics;
    private Transform _transform;
    private HNetworkView _sourceEntity;
    private float _maxLifeSpawn;

	[System.NonSerialized]public List<IEntityEffect> Effects;
	[System.NonSerialized] public ImpactConfigurationStack ImpactBehaviors;

	public bool ExpireProxyProjectile;

	private readonly ImpactDataContext _impactData = new ImpactDataContext();

	public void Awake()
	{
		_transform = transform;
		Physics = GetComponent<BulletProjectilePhysics>();
		_maxLifeSpawn = TimeToLive;
		// Impacts come from the physics tick as an event, so HandleImpact can only run during
		// Tick.
		Physics.OnImpact += HandleImpact;
	}

	public void Reset()
	{
		_sourceEntity = null;

		TimeToLive = _maxLifeSpawn;
		ExpireProxyProjectile = false;
	}
	
	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, HNetworkView source, int eventIndex, int eventHash)
	{
		_transform.position = fromPosition;
		_transform.rotation = initialRotation;
		//Make active
		gameObject.SetActive(true);
		
		_sourceEntity = source;
		
		Physics.Position = fromPosition;
		Physics.Velocity = initialVelocity;
		_eventHash = eventHash;
	}
	
	
	/// <summary>
	/// Time accumulator
	/// 
	/// Used to accumulate delta time rendered
	/// so that we can time step the projectile at the server's rate,
	/// so that collision happens at the same position at each value of TimeStep
	/// </summary>
	private float _timeAccumulator;

	/// <summary>
	/// The event hash. Used to send a network-addressed expiration message
	/// on this projectile, in case it missed the implicit expiration
	/// </summary>
	private int _eventHash;

	public void Update()
	{
		_timeAccumulator += Time.deltaTime;
		// Fixed-step catch-up at TimeStep: a 0.05 s frame runs four 0.016 s ticks, keeping
		// collision positions independent of frame rate.
		while (_timeAccumulator > 0)
		{
			//Check the bullet phy state at the most recent index
			Tick(TimeStep);
			_timeAccumulator -= TimeStep;
			
		}

		if (TimeToLive <= 0)
		{
			DestroyPooled();
		}
	}

	public void Think(float tickSize)
	{
		// When the owner is gone, the lifetime is set to -1 and the step is skipped, so the
		// projectile never moves again and IsDone reports true.
		if (_sourceEntity == null)
		{
			//This projectile doesnt have an owner anymore so instantly kill
			TimeToLive = -1;
			return;
		}
		
		Tick(TimeStep);
	}


	public bool IsDone()
	{
		return TimeToLive <= 0;
	}
	
	public void Tick(float deltaTime)
	{
		Physics.Tick(deltaTime);
		
		TimeToLive -= deltaTime;
	}
    
    public void HandleImpact(HitInfo hit) 
    {
		
    	// Impact behaviors run only when a stack has been assigned; expiry and proxy notification
    	// below happen either way.
    	if (ImpactBehaviors != null)
    	{
			_impactData.Reset();
			_impactData.HitInfo = hit; 
			_impactData.Velocity = Physics.Velocity;
			_impactData.EntityEffects = Effects;
			// The owner may be gone by the time the impact happens, in which case no source is set.
			_impactData.SourceEntity = _sourceEntity != null ? _sourceEntity.gameObject : null;
	        _impactData.CarrierEntity = gameObject;

	        _impactData.EventHash = _eventHash;

	        _impactData.HitboxIdentifier = hit.HitboxIdentifier;
	        
			// Stats come from the hit hitbox when there is one, and otherwise from the entity
			// registered on the hit transform.
			_impactData.HitStats = hit.HitboxIdentifier != null ? hit.HitboxIdentifier.Stats : RefTrackedBehavior<EntityStats>.GetByTransform(hit.Transform);
			
			
	        _impactData.PopulateFromHit();
	        
	        if (ImpactBehaviors != null)
	        {
				var configs = ImpactBehaviors.Components;
		        
		        for (int i = 0; i < configs.Count; i++)
		        {
			        //Notify other systems that we have impacted the gameworld
			        var config = configs[i];
			        // Empty slots in the configured stack are skipped, so the rest of the stack
			        // still runs.
			        if(config == null) {
				        continue;
		        	}    
					config.ImpactServer(_impactData);
		        }
	        }
    	}

		// An explicit expire message is sent to the proxies only when the launcher asked for one
		// and the owner still exists.
		if (ExpireProxyProjectile && _sourceEntity != null)
		{
			Singleton<BallisticsManagerBase>.Instance.Server().ExpireProxyProjectile(_eventHash, _sourceEntity.networkView);	
		}
		
		// Any impact ends the projectile, even when no behaviors ran.
		TimeToLive = -1;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
