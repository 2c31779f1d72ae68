/*
 * Runs a fuel-burning resource drill on both server and clients. While powered, each frame burns
 * down NextFuelConsumption, and the server pulls one fuel item from storage slot 0 whenever that
 * timer goes negative, cutting power once the slot is empty. Think counts TimeTilNextResource down
 * on powered ticks and, on the server, rolls the loot table into Storage when it passes zero and
 * pings clients. Clients animate the drill bit along a curve, hold it raised after a failed
 * delivery, and fire effects on each downstroke.
 */
using System.Collections.Generic;
using UnityEngine;
using Oxide.Core;
using uLink;

public class DrillMachine : BaseMachine<DrillMachine>
{
	public float TimeTilNextResource { get; private set; }

	/// <summary>
	/// True while the current fuel unit still has burn time left or slot 0 holds at least one item,
	/// so power can be allowed before the first unit is pulled.
	/// </summary>
	public bool HasFuel
	{
		get
		{
			if (this.NextFuelConsumption > 0f)
			{
				return true;
			}
			ItemObject slot = this.Storage.GetSlot(0);
			return slot != null && slot.StackSize > 0;
		}
	}

	public string WindowTitleKey
	{
		get
		{
			return "Machines/Drill";
		}
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		this._currentAnimationOffset = 0f;
		this._hasDoneParticles = false;
		// Starts as failed so clients keep the bit raised until synced; the server clears it 0.1 s
		// later in DoServerDelayedSync.
		this._resourceFailed = true;
		this.TimeTilNextResource = this.SpawnTime;
		if (!uLink.Network.isClient)
		{
			base.Invoke("DoServerDelayedSync", 0.1f);
		}
		else if (Physics.Raycast(this.ParticleSystem.transform.position, Vector3.down, out RaycastHit raycastHit, 2f, 2097152))
		{
			// Moves the particle emitter onto the surface that a 2-unit downward ray hits in the
			// masked layers, so impact effects appear at ground level.
			this.ParticleSystem.transform.position = raycastHit.point;
		}
	}

	private void DoServerDelayedSync()
	{
		this._resourceFailed = false;
		this.InvalidateServer();
	}

	protected override float Think(float tickSizes)
	{
		if (base.Powered)
		{
			this.TimeTilNextResource -= tickSizes;
		}
		// The countdown runs on both sides, but only the server spawns loot and resets it.
		if (!uLink.Network.isServer)
		{
			return 0f;
		}
		if (this.TimeTilNextResource < 0f)
		{
			this.SpawnResource();
			this.TimeTilNextResource = this.SpawnTime;
			this.InvalidateServer();
			return 10f;
		}
		return 0.25f;
	}

	private void SpawnResource()
	{
		DrillMachine drill = this;
		if (!uLink.Network.isServer)
		{
			return;
		}
		List<ItemObject> loot = LootCalculator.Instance.RollConfig(this.LootConfig, base.gameObject, false);
		Interface.CallHook("OnDrillDispenserGather", new object[]
		{
			drill.gameObject,
			drill,
			loot
		});
		for (int i = 0; i < loot.Count; i++)
		{
			// The flag ends up holding the result of the last insertion; with an empty loot list
			// it keeps its previous value.
			this._resourceFailed = !this.Storage.GiveItemServer(loot[i], 0, int.MaxValue, false, false);
		}
		if (!this._resourceFailed)
		{
			base.RPC("DrillMachinePingResource", uLink.RPCMode.All, new object[0]);
		}
	}

	[uLink.RPC]
	public void DrillMachinePingResource(uLink.NetworkMessageInfo info)
	{
		// The RPC is sent to all, and the server ignores it, so only clients play the ping.
		if (uLink.Network.isServer)
		{
			return;
		}
		AudioManager.Instance.Play(this.PingSoundConfig, base.transform.position, false, null, -1f);
	}

	private void Update()
	{
		if (base.Powered)
		{
			this.NextFuelConsumption -= Time.deltaTime;
		}
		if (uLink.Network.isClient)
		{
			this.DoClientUpdate();
		}
		else
		{
			this.DoServerUpdate();
		}
	}

	private void DoServerUpdate()
	{
		if (base.Powered && this.NextFuelConsumption < 0f)
		{
			ItemObject slot = this.Storage.GetSlot(0);
			if (slot != null && slot.StackSize > 0)
			{
				ItemComponentFuel fuel = slot.GetComponent<ItemComponentFuel>(false);
				this.FuelPerSecond = fuel.BurnSpeed;
				// Each fuel item adds 1/BurnSpeed seconds of run time; a BurnSpeed of 0.2 gives 5
				// s per item.
				this.NextFuelConsumption += 1f / this.FuelPerSecond;
				slot.ReduceStackSize(1);
			}
			else
			{
				base.Powered = false;
			}
			this.InvalidateServer();
		}
	}

	private void DoClientUpdate()
	{
		float animationOffset = this._currentAnimationOffset + Time.deltaTime * this.AnimationSpeed;
		float drillBitHeight = this.DrillbitAnimationCurve.Evaluate(animationOffset);
		// Freezes the animation, because the offset is not advanced, and stops fumes when
		// unpowered, or when the last delivery failed once the bit is above 0.45, leaving it
		// parked high in its stroke.
		if ((this._resourceFailed && drillBitHeight > 0.45f) || !base.Powered)
		{
			ParticleSystemExtensions.SetEmissionRate(this.FumeParticles, 0f);
			return;
		}
		this.DrillBit.localPosition = new Vector3(this.DrillBit.localPosition.x, drillBitHeight, this.DrillBit.localPosition.z);
		ParticleSystemExtensions.SetEmissionRate(this.FumeParticles, 0f);
		this._currentAnimationOffset = animationOffset;
		// Below 0.1 the bit counts as striking the ground; _hasDoneParticles makes the effects
		// fire once per stroke and is re-armed when the bit lifts above 0.1 again.
		if (drillBitHeight < 0.1f)
		{
			if (!this._hasDoneParticles)
			{
				this._hasDoneParticles = true;
				this.ParticleSystem.Trigger(this.ParticleSystem.transform.position, Quaternion.LookRotation(Vector3.up));
				AudioManager.Instance.Play(this.ImpactSoundConfig, this.DrillBit.position, false, null, -1f);
				AudioManager.Instance.PlayScheduled(this.HydraulicSoundConfig, this.DrillBit.position, 0.1f, -1f);
				return;
			}
		}
		else
		{
			this._hasDoneParticles = false;
		}
	}

	public override void SerializeForSave(uLink.BitStream stream)
	{
		base.SerializeForSave(stream);
		// Field order here must match DeSerializeForSave.
		stream.WriteBoolean(this._resourceFailed);
		stream.WriteSingle(this.TimeTilNextResource);
		stream.WriteSingle(this.NextFuelConsumption);
	}

	public override void DeSerializeForSave(uLink.BitStream stream)
	{
		base.DeSerializeForSave(stream);
		this._resourceFailed = stream.ReadBoolean();
		this.TimeTilNextResource = stream.ReadSingle();
		this.NextFuelConsumption = stream.ReadSingle();
		ItemObject slot = this.Storage.GetSlot(0);
		if (slot != null && slot.StackSize > 0)
		{
			ItemComponentFuel fuel = slot.GetComponent<ItemComponentFuel>(false);
			this.FuelPerSecond = fuel.BurnSpeed;
		}
		if (this.Invalidated != null)
		{
			this.Invalidated();
		}
	}

	protected override bool CanBePower(bool value)
	{
		// Switching off is always allowed; switching on without fuel is refused with an alert.
		if (!this.HasFuel && value)
		{
			base.BroadcastAlert("Alerts/Insufficient Fuel");
			return false;
		}
		return true;
	}

	public UnityEngine.Transform DrillBit;

	public float AnimationSpeed = 1f;

	public UnityEngine.ParticleSystem FumeParticles;

	public AnimationCurve DrillbitAnimationCurve = new AnimationCurve();

	public LootTree LootConfig;

	public float FuelPerSecond = 0.2f;

	public float NextFuelConsumption;

	public float SpawnTime = 60f;

	public ImpactSetParticleEffect ParticleSystem;

	private float _currentAnimationOffset;

	private bool _hasDoneParticles;

	private bool _resourceFailed = true;

	public ImpulseSoundConfig HydraulicSoundConfig;

	public ImpulseSoundConfig ImpactSoundConfig;

	public ImpulseSoundConfig PingSoundConfig;
}
