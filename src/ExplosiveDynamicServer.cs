/*
 * Server-side behaviour for a placed explosive. It explodes TimeTilExplosion seconds after being
 * armed, when triggered as a trap, or when its EntityStats publish event type 0, unless
 * Invulnerable. Detonation network-spawns ExplosionPrefab at the configured offset, configures and
 * fires its ExplosionServer, optionally alerts the local ownership stake, and then
 * network-destroys the explosive, with Oxide hooks around it. Subclasses add behaviour through
 * CustomUpdate, which runs before the countdown check each frame.
 */
using System;
using Oxide.Core;
using UnityEngine;

[SDKScript(Full=true)]
public class ExplosiveDynamicServer : HurtMonoBehavior, ITrap
{
	public bool IsArmed { get; private set; }

	internal void Awake()
	{
		this.EntityStats = base.GetComponent<EntityStats>();
		if (this.EntityStats)
		{
			this.EntityStats.OnEventPublished += new EventPublished(this.EntityStatsOnOnEventPublished);
		}
	}

	private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
	{
		IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
		if (eventTypeEventData != null && eventTypeEventData.EventType == 0 && !this.Invulnerable)
		{
			// The detonation is delayed by a random 0.2 to 0.5 s.
			base.Invoke("Explode", 0.2f + UnityEngine.Random.value * 0.3f);
		}
	}

	public virtual void OnNetInstantiate()
	{
		this._hasExploded = false;
		this.IsArmed = false;
		if (this.ArmOnStart)
		{
			this.ArmServer();
		}
	}

	private void Update()
	{
		float time = Time.time;
		this.CustomUpdate(time);
		// _hasExploded keeps a defused or already detonated explosive from firing again.
		if (this.IsArmed && !this._hasExploded && this._explodeTime < time)
		{
			this.Explode();
		}
	}

	protected virtual void CustomUpdate(float time)
	{
	}

	protected void SetExplodeTime(float t)
	{
		this._explodeTime = t;
	}

	public void ArmServer()
	{
		this.IsArmed = true;
		this.SetExplodeTime(Time.time + this.TimeTilExplosion);
		// Clearing the earlier buffered call first leaves only the latest armed state for clients
		// that join later.
		this.RemoveRPCsByName("SyncArmed");
		base.RPC("SyncArmed", uLink.RPCMode.OthersBuffered, new object[]
		{
			this.IsArmed
		});
	}

	public void TriggerTrap(Collider other)
	{
		this.Explode();
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(base.transform.position, this.Configuration.ExplosionRadius);
		Gizmos.DrawCube(base.transform.position + base.transform.rotation * this.Configuration.ExplosionOffset, Vector3.one * 0.1f);
	}

	public void Explode()
	{
		this.ExplodeNoDestroy();
		HNetworkManager.Instance.NetDestroy(base.networkView);
	}

	public void ExplodeNoDestroy()
	{
		GameObject explosion = HNetworkManager.Instance.NetInstantiate(this.ExplosionPrefab.GetComponent<NetworkInstantiateConfig>(), base.transform.position + base.transform.rotation * this.Configuration.ExplosionOffset, base.transform.rotation, GameManager.GetSceneTime(), ushort.MaxValue);
		ExplosionServer explosionServer = explosion.GetComponentByInterface<ExplosionServer>();
		// A non-null result from an OnItemExplode hook skips configuring, firing and flagging the
		// already spawned explosion; Explode still removes the explosive afterwards.
		if (Interface.CallHook("OnItemExplode", new object[]
		{
			this,
			explosionServer
		}) != null)
		{
			return;
		}
		explosionServer.SetData(this.Configuration);
		explosionServer.SetEntitySource(this.SourceObject);
		explosionServer.Explode();
		if (this.TriggerUnderAttack)
		{
			OwnershipStakeServer ownerStake = ConstructionManager.Instance.GetOwnerStake(base.transform.position);
			if (ownerStake != null)
			{
				ownerStake.TriggerAttack();
			}
		}
		this._hasExploded = true;
		Interface.CallHook("OnItemExploded", new object[]
		{
			this,
			explosionServer
		});
	}

	private float _explodeTime;

	public ExplosionConfiguration Configuration;

	public GameObject ExplosionPrefab;

	public float TimeTilExplosion = 30f;

	public bool ArmOnStart;

	protected EntityStats EntityStats;

	public bool Invulnerable;

	public bool TriggerUnderAttack;

	public GameObject SourceObject;

	protected bool _hasExploded;
}
