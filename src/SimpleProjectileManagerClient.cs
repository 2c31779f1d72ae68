/*
 * Client-side projectile whose physics advances only when a caller invokes Think, while Update
 * moves the transform smoothly from the last rendered position toward the newest physics position.
 * Awake caches the transform and physics component and subscribes HandleImpact to the physics
 * impact event, so Launch must come after Awake and, for a reused instance, after Reset. On
 * impact, a hit on a hitbox is reported as an event hint to the client ballistics manager, the
 * projectile expires itself, and a filled impact context is passed to each non-null impact
 * configuration.
 */
using UnityEngine;



public class SimpleProjectileManagerClient : HurtMonoBehavior, IChildSimulatedEntity
{
	public float TimeToLive = 4.0f;

	[HideInInspector]
	public BulletProjectilePhysics Physics;
	private Transform _transform;
	[HideInInspector]
	public ImpactConfigurationStack ImpactBehaviors;
	private int _ticksSinceLaunch;
	private GameObject _sourceEntity;
	private float _maxLifeSpawn;
	private int _eventIndex;
	
	public int EnableVisualOnTick = 5;
	public GameObject VisualGameObject;
	
	private Vector3 _lerpFromPosition;
	private Vector3 _lerpToPosition;
	
    private Quaternion _fromRotation;
	private Quaternion _toRotation;
	
	private float _lastTickTime;
	private float _lerpTime;
	
	public bool RotateToVelocity;
	private float _lastUpdateTime;

	private readonly ImpactDataContext _impactContext = new ImpactDataContext();
	private Vector3 _launchPosition;

	public void Awake ()
	{
		_transform = transform;
		Physics = GetComponent<BulletProjectilePhysics>();
		//Store this for later
		_maxLifeSpawn = TimeToLive;

		Physics.OnImpact += HandleImpact;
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
		_eventIndex = 0;
		// Reset clears ImpactBehaviors, so impact configurations run only if a caller assigns them
		// again after each reuse.
		ImpactBehaviors = null;
	}
	
	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, int eventIndex)
	{
		_transform.position = fromPosition;
		_transform.rotation = initialRotation;
		//Make active
		gameObject.SetActive(true);
		_ticksSinceLaunch = 0;
		
		_sourceEntity = source;
		
		Physics.Position = fromPosition;
		Physics.Velocity = initialVelocity;
		_eventIndex = eventIndex;
		
		_lerpFromPosition = fromPosition;
		_lerpToPosition = fromPosition;
		_launchPosition = fromPosition;
		// Initial interpolation window, used until the first Think measures a real interval
		// between ticks.
		_lerpTime = .05f;
	}
	
	public void Update()
	{
		_lastUpdateTime = Time.time;
		// InverseLerp clamps to 0..1, so the transform stops at the newest physics position once
		// the window has passed; with _lastTickTime 10.00, _lerpTime 0.05 and Time.time 10.02, the
		// factor is 0.4.
		var lerpFactor = Mathf.InverseLerp(_lastTickTime, _lastTickTime  + _lerpTime, _lastUpdateTime);
		
		Vector3 targetPosition = Vector3.Lerp(_lerpFromPosition, _lerpToPosition, lerpFactor);
		
		
		if (RotateToVelocity)
		{
			Quaternion targetRotation = Quaternion.Lerp(_fromRotation, _toRotation, lerpFactor);
			_transform.SetPositionAndRotation(targetPosition, targetRotation);
		}
		else
		{
			_transform.position = targetPosition;
		}
	}
	
	public void Think(float deltaTime)
	{
		_ticksSinceLaunch++;

		// Because of the minus one and the exact equality, the visual switches on once, at the
		// sixth Think call when EnableVisualOnTick is 5.
		if (VisualGameObject != null && EnableVisualOnTick == _ticksSinceLaunch - 1)
		{
			VisualGameObject.SetActive(true);	
		}
		
		
		Physics.Tick(deltaTime);
		
		// Interpolation restarts from the currently rendered position rather than the previous
		// physics position, which avoids a visible jump.
		_lerpFromPosition = _transform.position;
		_lerpToPosition = Physics.Position;
		
		if (RotateToVelocity)
		{
			_fromRotation = _transform.rotation;
			_toRotation = Quaternion.LookRotation(Physics.Velocity);
		}
		
		var time = Time.time;
		// The next window is the time elapsed since the previous tick, and the tick start is taken
		// from the last Update's time.
		_lerpTime = time - _lastTickTime;
		_lastTickTime = _lastUpdateTime;
		TimeToLive -= deltaTime;
	}

	public bool IsDone()
	{
		return TimeToLive <= 0;
	}

	public void HandleImpact(HitInfo hit)
	{
		if (hit.HitboxIdentifier != null)
		{
			var networkView = hit.HitboxIdentifier.NetworkView;
			var manager = RefTrackedBehavior<NetworkEntityManagerBase>.GetByTransform(networkView.transform);
			// TargetEntityTime is 0 when no entity manager is found; ProjectionAge is cast to a
			// byte, so tick counts above 255 wrap.
			Singleton<BallisticsManagerBase>.Instance.Client().EventHints.Add(new BallisticsEventHintClient()
			{
				ViewId = hit.HitboxIdentifier.NetworkView.viewID, 
				Hitbox = hit.HitBox,
				TargetEntityTime = (manager == null ? 0 : (int) manager.EntityTimeFluid),
				EventIndex = _eventIndex,
				ProjectionAge = (byte)_ticksSinceLaunch,
				ImpactPositionEntityOffset = hit.Point - networkView.transform.position
				
				
			});
		}
		
		
		
		
		//Expire 
		TimeToLive = -1;
		
		if (ImpactBehaviors != null)
		{
			_impactContext.Reset();
			
			_impactContext.HitInfo = hit;
			_impactContext.Velocity = Physics.Velocity;
			_impactContext.HitSomething = true;
			_impactContext.HitboxIdentifier = hit.HitboxIdentifier;
			_impactContext.SourceEntity = _sourceEntity;
			_impactContext.CarrierEntity = gameObject;
			// This reads _sourceEntity.transform, so an impact with configurations assumes Launch
			// was given a source.
			_impactContext.SourceRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(_sourceEntity.transform);
			_impactContext.SourcePosition = _launchPosition;

			_impactContext.PopulateFromHit();
                
			if (ImpactBehaviors != null)
			{
				var configs = ImpactBehaviors.Components; 
		                
				for (int i = 0; i < configs.Count; i++)
				{
					//Notify other systems that we have impacted the gameworld
					var config = configs[i];
					if(config == null) {
						continue;
					}    
					config.ImpactClient(_impactContext);
				}
			}
		}
		
		if (VisualGameObject != null)
		{
			VisualGameObject.SetActive(false);
		}
	}



}
