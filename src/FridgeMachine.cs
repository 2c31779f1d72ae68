/*
 * Fridge machine that burns fuel from inventory slot 0 while powered and applies a strong cooling
 * effect to its own stats until the internal temperature falls below the target. All logic in
 * Think runs on the server. Temperature or burn-timer changes beyond a threshold trigger a resync.
 * Once the fuel runs out, the fridge switches itself off.
 */
using System;
using UnityEngine;

public class FridgeMachine : BaseMachine<FridgeMachine>, IEffectZoneBuilder
{
	/// <summary>
	/// Cooling is applied at or above this internal temperature and removed below it.
	/// </summary>
	const float TEMPERATURE_TARGET = -15;

	public float FuelBurnRateMultiplier = 0.012f;
	[NonSerialized]
	public float CoolantPerSecond;
	//used for coolant
	[NonSerialized]
	public float NextCoolantConsumption;
	[NonSerialized]
	public float Temperature;
	private float _lastTemperature;
	private float _lastNextFuelConsume;

	private EffectZoneConfiguration _externalTemperatureEffectZoneConfig;
	private DistanceFalloffEffectorZone _effectorZone;
	
	private IEntityFluidEffect _internalTempFluidEffect;
	private IEntityFluidEffect _externalTempFluidEffect;
	
	public EffectZoneConfiguration GetEffect()
	{
		return _externalTemperatureEffectZoneConfig;
	}

	protected override void Awake()
	{
		base.Awake();
		if (EntityFluidEffectKeyDatabase.Instance != null)
		{
			// The config is built only when the key database exists; GetEffect and
			// RecalculateTemperatureAdjustment rely on it.
			_externalTemperatureEffectZoneConfig = new EffectZoneConfiguration
			{
				Effect =
					new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature,
						EEntityEffectFluidModifierType.Continuous, -80, 0, false, true, true, float.MinValue,
						float.MaxValue)
			}
			;
		}

		ThinksPerSecond = 0.2f;
		_effectorZone = GetComponent<DistanceFalloffEffectorZone>();
		if (_effectorZone != null)
		{
			_effectorZone.SetWeight(1);
		}
	}

	protected override void NetworkStart()
	{
		if (uLink.Network.isServer)
		{
			// The fluid effects are looked up only on the server, because Think reads them there
			// only.
			_internalTempFluidEffect = Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.InternalTemperature);
			_externalTempFluidEffect = Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature);
		}
		NextCoolantConsumption = 0;
		base.NetworkStart();
	}

	protected override float Think(float tickSizes)
	{
		if (uLink.Network.isClient)
		{
			return 0;
		}

		bool invalidate = false;
		float returnAmount = 0.01f;//using return to get the invalidate a bit more stable

		Temperature = _internalTempFluidEffect.GetValue(true);

		// A change of more than 0.55 in temperature or in the burn timer since the last sync
		// causes a resync, which keeps small drifts from flooding clients.
		if (!Mathfx.Approx(_lastTemperature, Temperature,0.55f) || !Mathfx.Approx(_lastNextFuelConsume, NextCoolantConsumption,0.55f))
		{
			_lastTemperature = Temperature;
			_lastNextFuelConsume = NextCoolantConsumption;
			invalidate = true;
			returnAmount += 1;
		}

		if (Powered)
		{
			RecalculateTemperatureAdjustment(Temperature);
			NextCoolantConsumption -= tickSizes;
		}

		// Fuel is taken only when powered and the previous item has fully burned.
		if ((Powered == false) || (NextCoolantConsumption > 0))
		{
			if (invalidate)
				InvalidateServer();
			return returnAmount;
		}

		ItemObject fuelItem = Storage.GetSlot(0);
		if (fuelItem != null && fuelItem.StackSize > 0)
		{
			var fuelComponent = fuelItem.GetComponent<ItemComponentFuel>();
			CoolantPerSecond = fuelComponent.BurnSpeed * FuelBurnRateMultiplier;
			// One item lasts 1 / CoolantPerSecond seconds. For example, BurnSpeed 1 times 0.012
			// gives about 83 seconds.
			NextCoolantConsumption += 1 / CoolantPerSecond;
			fuelItem.ReduceStackSize(1);
		}
		else
		{
			// An empty fuel slot turns the machine off, even during a tick when cooling was just
			// applied.
			Powered = false;
		}
		InvalidateServer();
		return returnAmount;
	}

	void RecalculateTemperatureAdjustment(float storageTemperature)
	{
		if(storageTemperature >= TEMPERATURE_TARGET)
		{
			_externalTemperatureEffectZoneConfig.Effect.Apply(Stats, EntityEffectSourceData.StatRelated);
		}
		else
		{			
			_externalTemperatureEffectZoneConfig.Effect.Remove(Stats);
		} 
	}

	protected override bool CanBePower(bool value)
	{
		if (false == value)
		{
			return true;//always allow for the off direction
		}
		
		// Turning on is allowed while the previous fuel item still has burn time left, even with
		// an empty slot.
		if(NextCoolantConsumption > 0)
		{
			//if we haven't burned all the fuel from the last fuel item, we can turn on
			return true;
		}
		
		ItemObject fuelItem = Storage.GetSlot(0);
		if (fuelItem != null && fuelItem.StackSize > 0)
		{
			return true;
		}
		BroadcastAlert("Alerts/Insufficient Fuel");
		return false;
	}

	protected override void OnPowerSet()
	{
		if (!uLink.Network.isServer) return;

		base.OnPowerSet();
	}

	public override void SerializeForSave(uLink.BitStream stream)
	{
		base.SerializeForSave(stream);
		stream.WriteSingle(NextCoolantConsumption);
		stream.WriteSingle(Temperature);
	}

	public override void DeSerializeForSave(uLink.BitStream stream)
	{
		base.DeSerializeForSave(stream);
		NextCoolantConsumption = stream.ReadSingle();
		Temperature = stream.ReadSingle();

		// CoolantPerSecond is not saved, so it is recomputed from whatever fuel sits in slot 0
		// after loading.
		ItemObject fuelItem = Storage.GetSlot(0);
		if (fuelItem != null && fuelItem.StackSize > 0)
		{
			var fuelComponent = fuelItem.GetComponent<ItemComponentFuel>();
			CoolantPerSecond = fuelComponent.BurnSpeed * FuelBurnRateMultiplier;
		}
	}
}
