using UnityEngine;


public class SimpleProjectileManagerProxy : HurtMonoBehavior, IExpirableProjectile, IPostProxyResolutionCallback
{
	public float TimeToLive = 4.0f;
	[System.NonSerialized] public BulletProjectilePhysics Physics;
	private Transform _transform;
	private int _ticksSinceLaunch;
	
	private NetworkEntityManagerBase _sourceEntity;
	private float _maxLifeSpawn;

	public int EnableVisualOnTick = 5;
	public GameObject VisualGameObject;

	[System.NonSerialized] public ImpactConfigurationStack ImpactBehaviors;


	public void Awake ()
	{
		_transform = transform;
		Physics = GetComponent<BulletProjectilePhysics>();
		//Store this for later
		_maxLifeSpawn = TimeToLive;
	}

	public void Reset()
	{
		_sourceEntity = null;
		if (VisualGameObject != null)
		{
			VisualGameObject.SetActive(false);
		}
		
		TimeToLive = _maxLifeSpawn;
		_ticksSinceLaunch = 0;
		_timeAccumulator = 0;
		_eventHash = 0;
	}
	
	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, NetworkEntityManagerBase source, int eventHash, float launchDelay = 0f)
	{
		_transform.position = fromPosition;
		_transform.rotation = initialRotation;
		//Make active
		gameObject.SetActive(true);
		_ticksSinceLaunch = 0;
		
		_sourceEntity = source;
		
		Physics.Position = fromPosition;
		Physics.Velocity = initialVelocity;
		_eventHash = eventHash;
		//Offset the accumulator locally to account for the fact that the projectile has been around for launchdelay
		//Assert launchDelay is negative
		_timeAccumulator = -launchDelay;
		_lerpToPosition = fromPosition;
		_lerpFromPosition = fromPosition;

	}
	
	/// <summary>
	/// Position lerp from position
	/// 
	/// Tracks
	/// the position of the bullet for the last tick to facilitate
	/// interpolation between the two values based on how many ticks have occured
	/// since the last render
	/// </summary>
	private Vector3 _lerpFromPosition;
	/// <summary>
	/// Position lerp to
	/// 
	/// Target position of the bullet
	/// </summary>
	private Vector3 _lerpToPosition;
	
	/// <summary>
	/// Time accumulator
	/// 
	/// Used to accumulate delta time rendered
	/// so that we can time step the projectile at the server's rate,
	/// so that collision happens at the same position at each tick
	/// </summary>
	private float _timeAccumulator;

	/// <summary>
	/// The event hash. Used to expire this projectile independent of its
	/// TTL. 
	/// </summary>
	private int _eventHash;

	/// <summary>
	/// Last tick time. Used to resolve the interpolation between old tick and
	/// new tick
	/// </summary>
	private float _lastTickTime;

	public bool RotateToVelocity;

	public void Update()
	{
		_timeAccumulator += Time.deltaTime;
		
		
		// Proxies step at a fixed 0.05 s rather than TimeStep. The tick size, the decrement and
		// the lerp divisor below must all stay equal.
		while (_timeAccumulator > 0)
		{
			//Check the bullet phy state at the most recent index
			Think(0.05f);
			_timeAccumulator -= 0.05f;
			
		}

		if (TimeToLive <= 0)
		{
			DestroyPooled();
			if (VisualGameObject != null)
			{
				VisualGameObject.SetActive(false);
			}
			
			Singleton<BallisticsManagerBase>.Instance.Client().ExpireProjectile(_eventHash);
		}

		//Set our lerp percentage based on how far between the old tick and the new tick we are,
		//don't go further than one tick
		var lerpFactor = (Time.time - _lastTickTime) /  0.05f;

		//lerp the position
		var targetPosition = Vector3.Lerp(_lerpFromPosition, _lerpToPosition, lerpFactor);
		
		if (RotateToVelocity)
		{
			_transform.SetPositionAndRotation(targetPosition, 
                Quaternion.LookRotation(Physics.Velocity));

		}
		else
		{
			_transform.position = targetPosition;
		}
	}
	
	public void Think(float tickSize)
	{
		_ticksSinceLaunch++;

		if (VisualGameObject != null && EnableVisualOnTick == _ticksSinceLaunch)
		{
			VisualGameObject.SetActive(true);	
		}
		
		Physics.Tick(tickSize);
		// The from/to shift keeps interpolation exactly one tick behind the physics position.
		_lerpFromPosition = _lerpToPosition;
		_lerpToPosition = Physics.Position;
		_lastTickTime = Time.time;
		TimeToLive -= tickSize;
	}

	public bool IsDone()
	{
		return TimeToLive <= 0;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public void ServerImpact()
	{
		// Instead of vanishing at once, the proxy lives on for the source's render offset, so a
		// delayed view still reaches the impact point. With no source it ends at once.
		TimeToLive = _sourceEntity == null ? 0 :_sourceEntity.GetRenderOffsetTime();
	}


    public void OnPostProxyResolution()
    {
        //When on the headless build, remove objects that aren't needed for simulation
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            gameObject.StripPrefabForServer(stripColliders:true);
        }
    }
}
