using UnityEngine;

/// <summary>
/// Contains the classes for a bullet that is driven by the server.
///
///
/// </summary>
public class SimpleProjectileManagerServer : HurtMonoBehavior, IChildSimulatedEntity
{

	// ReSharper disable FieldCanBeMadeReadOnly.Local
	[System.NonSerialized] EffectsContainer _effects;

	[System.NonSerialized]
	public BulletProjectilePhysics Physics;
	 private Transform _transform;
	
	[System.NonSerialized] public ImpactConfigurationStack ImpactBehaviors;
	
	 private int _ticksSinceLaunch;
	
	 private EntityReferenceCache _sourceEntity;
	 private float _maxLifeSpawn;

	 private Vector3 _launchPosition;
	
	[HideInInspector]
	public Vector3 ExpectedPosition;
	[HideInInspector]
	public Vector3 ActualStart;
	[HideInInspector]
	public Vector3 ActualVelocity;
	private int _eventHash;

	 public bool ExpireProxyProjectile;
	
	public ImpulseEffectAsset WhisbyEffect;
	public bool WhisbyEnabled = false;
	private bool _whisbyTriggered = false;
	public float WhisbyMaxDistance;
	
	/// <summary>
	/// The item from which this projectile was fired - used for determining
	/// server side logic for projectile damage profiles - namely, silenced projectiles
	/// </summary>
	public ItemObject SourceItem;
	public float TimeToLive = 4.0f;
	public float TimeStep = .016f;	

	private readonly ImpactDataContext _impactData = new ImpactDataContext();
	
	public void Awake()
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

		TimeToLive = _maxLifeSpawn;
		_ticksSinceLaunch = 0;
		ExpireProxyProjectile = false;
		ImpactBehaviors = null;
		WhisbyEnabled = false;
		_whisbyTriggered = false;
		
		
		if (_effects != null)
		{
			Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(_effects);
			_effects = null;
		}
	}
	
	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, EntityReferenceCache source, int eventIndex, int eventHash)
	{
		_launchPosition = fromPosition;
		_transform.position = fromPosition;
		_transform.rotation = initialRotation;
		//Make active
		gameObject.SetActive(true);
		_ticksSinceLaunch = 0;
		
		_sourceEntity = source;
		
		Physics.Position = fromPosition;
		Physics.Velocity = initialVelocity;
		_eventHash = eventHash;
	}
	
	public void Think(float tickSize)
	{
		// With no owner, the projectile expires and does not tick. Tick dereferences _sourceEntity
		// when it reports denied hits.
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
		_ticksSinceLaunch++;
		
		
		// A hint is looked up by event hash plus tick age, which must match the ProjectionAge the
		// client sent with the hit.
		var hint = SingletonSlowUpdater<AntilagHintManager>.Instance.GetHint(_eventHash, _ticksSinceLaunch);

		if (hint != null)
		{
			ExpectedPosition = hint.AntilagPosition;
			ActualStart = Physics.Position;
		}
		
		var oldPosition = Physics.Position;
		// The hint goes into the physics step so the step can test against the rewound hitbox
		// position.
		Physics.Tick(deltaTime, hint);
		
		_transform.position = Physics.Position;
		
		CheckWhisBy(oldPosition, Physics.Position);


		// If the hinted target's stats are inactive, the hint counts as consumed, so no denial is
		// reported.
		if (hint != null && hint.HitboxManager != null && hint.HitboxIdentifier.Stats != null && !hint.HitboxIdentifier.Stats.IsActive())
		{
			//This event went through but we're using the stats object to detect activeness
			hint.Consumed = true;
		}
		
		// A hint still not consumed after the step means the claimed hit did not reproduce on the
		// server, and the owner is told the hit was denied.
		if (hint != null&& !hint.Consumed)
		{
			//We didnt hit anything and this was represented as a nonhit event, so we can
			//notify the server that we denied a shot
			Singleton<BallisticsManagerBase>.Instance.Server().NotifyHitDenied(_sourceEntity.networkView.owner);
		}
		
		TimeToLive -= deltaTime;
	}
	
	public void HandleImpact(HitInfo hit) 
	{
		
		
		if(ImpactBehaviors != null)
		{
		
			_impactData.Reset();
			
			
			_impactData.SourcePosition = _launchPosition;
			_impactData.HitInfo = hit; 
			_impactData.Velocity = Physics.Velocity;
			// _effects must have been set through SetEffects before an impact happens with
			// ImpactBehaviors assigned.
			_impactData.EntityEffects = _effects.Effects;
			_impactData.SourceEntity = _sourceEntity.gameObject;
			_impactData.CarrierEntity = gameObject;
			_impactData.SourceRefCache = _sourceEntity;
			
			
			_impactData.EventHash = _eventHash;
			_impactData.HitboxIdentifier = hit.HitboxIdentifier;
			
			_impactData.SourceItem = SourceItem;
			
			_impactData.PopulateFromHit();
                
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
					config.ImpactServer(_impactData);
				}
			}
		}

		if (ExpireProxyProjectile)
		{
			Singleton<BallisticsManagerBase>.Instance.Server()
				.ExpireProxyProjectile(_eventHash, _sourceEntity.networkView); 
		}
		
		TimeToLive = -1;
	}

	
		
	
	/// <summary>
	/// Check whether this step of the projectile passed close enough to a player to trigger the whiz-by effect
	/// </summary>
	/// <param name="oldPosition"></param>
	/// <param name="newPosition"></param>
	void CheckWhisBy(Vector3 oldPosition, Vector3 newPosition)
	{
		
		// Fires at most once per projectile, and only when enabled and an effect asset is set.
		if (_whisbyTriggered || WhisbyEffect == null || !WhisbyEnabled)
		{
			return;
		}
		
		var players = Singleton<GameManager>.Instance.GetSessions().GetEnumerator();
		float rad2 = WhisbyMaxDistance * WhisbyMaxDistance;

		while (players.MoveNext())
		{
			var player = players.Current;
			
			// Sessions with no value or no world entity are skipped, and so is the shooter's own
			// session.
			if(player.Value == null || (_sourceEntity != null && _sourceEntity.networkView.owner == player.Key) || player.Value.WorldPlayerEntity == null) {
				continue;
			}
			
			Vector3 entityPosition = player.Value.WorldPlayerEntity.Transform.position;
			
			// The closest point on this tick's segment is used, so fast bullets that jump past a
			// player between ticks are still caught.
			var closest = Mathfx.GetClosestPointOnLineSegment3D(oldPosition, newPosition, entityPosition);
			
			
			if ((closest - entityPosition).sqrMagnitude < rad2)
			{
				TriggerWhisByEffect(player.Value, closest);
			}
		}
		
	}

	void TriggerWhisByEffect(PlayerSession playerSession, Vector3 closest)
	{
		// The flag is set before the host check, so a projectile that reaches the host's own
		// entity first never whizzes anyone else.
		_whisbyTriggered = true;
		
		
		// Send an impact message
		var context = new ImpulseEffectContext{HitEntity = playerSession.WorldPlayerEntity.networkView,
		Position = closest, Velocity = Physics.Velocity};

		if (context.HitEntity.isMine)
		{
			//Dont trigger on the compatibility host to prevent spamming
			return;
		}

		context.Normal = (closest - playerSession.WorldPlayerEntity.Transform.position).normalized;
		
#pragma warning disable
		Singleton<EffectManagerServer>.Instance.TriggerEffectAssetSingle(WhisbyEffect, context, context.HitEntity.owner);
#pragma warning restore
	}


	void SpawnMissDebug(EventHitboxHint hint)
	{
		Debug.Log("Spawning miss object");
		ActualVelocity = Physics.Velocity;
		Debug.DrawRay(ActualStart, ActualVelocity, Color.red, 100);
		var goParent = new GameObject("Miss ");
		goParent.transform.position = ExpectedPosition;
		var antilagHitbox = Instantiate(hint.ServerHitboxConfig);
		antilagHitbox.name = "antilag" + hint.TargetEntityTime;
		antilagHitbox.transform.position = ExpectedPosition;
		antilagHitbox.transform.parent = goParent.transform;

		var actualHitbox = Instantiate(hint.ServerHitboxConfig);
		actualHitbox.name = "actual" + hint.HitboxManager.GetComponent<NetworkEntityManagerBase>().EntityTime;
		actualHitbox.transform.position = hint.ServerTransform.position;
		actualHitbox.transform.parent = goParent.transform;
	}
    
    /// <summary>
    /// Reset runs before pooling, so the effects container goes back to the class pool on every
    /// destroy path.
    /// </summary>
    public override void DestroyPooled()
    {
	    Reset();
	    base.DestroyPooled();
    }

    public void SetEffects(EffectsContainer container)
    {
		_effects = container;
		// Acquire is paired with ReleaseInstanceExplicit in Reset, so each container stays alive
		// until every projectile holding it resets.
		container.Acquire();
    }
}
