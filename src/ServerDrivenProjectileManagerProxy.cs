using UnityEngine;

//Contains the classes for a bullet that is driven by the server
//Lives on proxies
//When this is spawned on the proxy, only the Launch method is called
//Thereafter its completely cut off, and it travels along its set parameters
//until its TimetoLive expires


public class ServerDrivenProjectileManagerProxy : HurtMonoBehavior, IExpirableProjectile
{
	/// <summary>
	/// Lifetime in seconds; it is copied to _maxLifeSpawn in Awake so pooled reuse restores the
	/// prefab value in Reset.
	/// </summary>
	public float TimeToLive = 4.0f;
	public float TimeStep = .016f;
	public BulletProjectilePhysics Physics; 
	private Transform _transform;
	private int _ticksSinceLaunch;
	private float _maxLifeSpawn;

	/// <summary>
	/// The visual is switched on only when the tick count equals this exactly, so the tracer stays
	/// hidden for the first few steps near the muzzle.
	/// </summary>
	public int EnableVisualOnTick = 5;
	public GameObject VisualGameObject;
	private IProjectileImpactBehavior _impactBehavior;
	

	public void Awake ()
	{
		_transform = transform;
		Physics = GetComponent<BulletProjectilePhysics>();
		_impactBehavior = GetComponent<IProjectileImpactBehavior>();
		_maxLifeSpawn = TimeToLive;
	}

	public void Reset()
	{
		if (VisualGameObject != null)
		{
			VisualGameObject.SetActive(false);
		}
		
		TimeToLive = _maxLifeSpawn;
		_ticksSinceLaunch = 0;
		_timeAccumulator = 0;
		_eventHash = 0;
	}
	
	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, HNetworkView source, int eventHash, float launchDelay)
	{
		_transform.position = fromPosition;
		_transform.rotation = initialRotation;
		gameObject.SetActive(true);
		_ticksSinceLaunch = 0;
		
		Physics.Position = fromPosition;
		Physics.Velocity = initialVelocity;
		_eventHash = eventHash;
		// A launch delay makes the accumulator start negative, so the first steps wait until that
		// much frame time has passed.
		_timeAccumulator = -launchDelay;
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
	/// The event hash. Used to expire this projectile independent of its
	/// TTL. 
	/// </summary>
	private int _eventHash;

	public void Update()
	{
		_timeAccumulator += Time.deltaTime;
		
		
		// Fixed-step catch-up: a 0.05 s frame with TimeStep 0.016 runs four ticks and leaves the
		// accumulator at -0.014, which then absorbs part of the next frame.
		while (_timeAccumulator > 0)
		{
			//Check the bullet phy state at the most recent index
			Tick(TimeStep);
			_timeAccumulator -= TimeStep;
			
		}

		if (TimeToLive <= 0)
		{
			DestroyPooled();
			if (VisualGameObject != null)
			{
				VisualGameObject.SetActive(false);
			}
			
			// Expiry is reported under the event hash so the client ballistics manager can drop
			// its record of this projectile.
			Singleton<BallisticsManagerBase>.Instance.Client().ExpireProjectile(_eventHash);
		}
	}
	
	public void Think(float tickSize)
	{
		Tick(TimeStep);
	}

	public bool IsDone()
	{
		return TimeToLive <= 0;
	}

	public void Tick(float deltaTime)
	{
		_ticksSinceLaunch++;

		if (VisualGameObject != null && EnableVisualOnTick == _ticksSinceLaunch)
		{
			VisualGameObject.SetActive(true);	
		}

		Physics.Tick(deltaTime);
		
		TimeToLive -= deltaTime;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public void ServerImpact()
	{
		// The guard keeps a projectile that has already expired from playing its client impact a
		// second time.
		if (TimeToLive > 0)
		{
			_impactBehavior.ImpactClient(new HitInfo(), Vector3.zero);
			TimeToLive = 0;
		}
	}
}
