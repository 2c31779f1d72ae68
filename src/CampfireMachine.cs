/*
 * Simulates a fuel-burning fire on the server. While powered, Think burns one item from storage
 * slot 0 each time the burn timer runs out and sets the heat zone's weight from that fuel's burn
 * temperature; when slot 0 is empty, the fire turns itself off. Temperature is read from the
 * internal temperature effect on the stats. Temperature changes, fuel use and power changes push
 * state to clients through InvalidateServer. Between updates, clients only count the timer down
 * for display.
 */
using System.Collections.Generic;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;

public class CampfireMachine : BaseMachine<CampfireMachine> {

	public float MinAutoLightTemperature = 220f;


	public float FuelPerSecond = 0.2f;


	public float TemperatureMultiplier = 1.0f;


	public float MinLightTemperature = 0f;


	public AnimationCurve TemperatureCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);



	/// <summary>
	/// Not kept by Unity serialization; it travels in SerializeForSave instead.
	/// </summary>
	[System.NonSerialized]
	public float Temperature;

	[System.NonSerialized]
	public float NextFuelConsumption;

	public bool Extinguishable = true;

	public bool SensitiveToWater = true;

	public bool SensitiveToWind = true;

    private float _currentFuelTemp;

    /// <summary>
    /// True while the current item still has burn time left or slot 0 holds at least one more item.
    /// </summary>
    public bool HasFuel {

		get {

			if (this.NextFuelConsumption > 0f) {

				return true;

			}
			var item = this.Storage.GetSlot(0);

			if (item != null && item.StackSize > 0) {

				return true;

			}
			return false;

		}

	}
    
	private DistanceFalloffEffectorZone _effectorZone;
	private IEntityFluidEffect _internalTempFluidEffect;

	private float _lastTemperature;
	
	protected override void NetworkStart() {

		this.NextFuelConsumption = 0f;
		this._lastTemperature = 0f;
        this._currentFuelTemp = 0f;

		// Without EntityStats the setup stops here, leaving the zone and the internal temperature
		// effect unset.
		if (!this.Stats) {

			return;

		}
        this._effectorZone = this.GetComponent<DistanceFalloffEffectorZone>();

        if (this._effectorZone != null) {

			this._effectorZone.UnmappedObject = this.Stats;
			this._effectorZone.Effects = new List<EffectZoneConfiguration> { new EffectZoneConfiguration { Effect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 0f, 0f, false, true, true, float.MinValue, float.MaxValue) } };
			this._effectorZone.EffectsUnmapped = new List<EffectZoneConfiguration> { new EffectZoneConfiguration { Effect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 0f, 0f, false, true, true, float.MinValue, float.MaxValue) } };

		}
        this._internalTempFluidEffect = this.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.InternalTemperature);
    }

    protected override float Think(float tickSizes) {
		if (Network.isClient) {

			this.NextFuelConsumption -= tickSizes;
			return 0f;

		}
		float delayOffset = 0.01f;

		this.Temperature = this._internalTempFluidEffect.GetValue(true);

		// A temperature change pushes state to clients and stretches the returned delay by 0.1, to
		// 0.11 seconds.
		if (!Mathf.Approximately(this._lastTemperature, this.Temperature)) {

			this._lastTemperature = this.Temperature;
			this.InvalidateServer();
			delayOffset += 0.1f;

		}

		if (!this.Powered) {

			return delayOffset;

		}
		this.NextFuelConsumption -= tickSizes;

		if (this.NextFuelConsumption > 0f) {

			return delayOffset;

		}
		var item = this.Storage.GetSlot(0);
        
		if (item != null && item.StackSize > 0) {

            var fuelComponent = item.GetComponent<ItemComponentFuel>();
			this.FuelPerSecond = fuelComponent.BurnSpeed;
			this._currentFuelTemp = fuelComponent.BurnTemperature * this.TemperatureMultiplier;
			this._effectorZone.SetWeight(this._currentFuelTemp);
			// Burn time per item is the reciprocal of burn speed, so a BurnSpeed of 0.2 adds 5
			// seconds to the timer.
			this.NextFuelConsumption += 1.0f / this.FuelPerSecond;
			item.ReduceStackSize(1);

		} else {

			// Setting Powered runs OnPowerSet, which updates the zone and sends state.
			this.Powered = false;
			this._effectorZone.SetPowered(this.Powered);

		}
		this.InvalidateServer();
		return delayOffset;

	}

	protected override void OnPowerSet() {
		if (!Network.isServer) {

			return;

		}
		// Each power change restarts the internal temperature from zero, and switching off drops
		// the zone weight to 0.
		this._internalTempFluidEffect.SetValue(0f, EntityEffectSourceData.None);
		this._effectorZone.SetPowered(this.Powered);
		this._effectorZone.SetWeight(!this.Powered ? 0f : this._currentFuelTemp);
		base.OnPowerSet();

	}

	protected override bool CanBePower(bool value) {

		// A fire that is not extinguishable can be lit but cannot be put out.
		if (!this.Extinguishable && !value) {

			return false;

		}
		if (value && !this.HasFuel) {
			this.BroadcastAlert("Alerts/Insufficient Fuel");
			return false;

		}
		return true;

	}

	/// <summary>
	/// These are written after the base power flag, and DeSerializeForSave reads the three floats
	/// back in this same order.
	/// </summary>
	public override void SerializeForSave(BitStream stream) {
		base.SerializeForSave(stream);
		stream.WriteSingle(this.NextFuelConsumption);
		stream.WriteSingle(this._currentFuelTemp);
		stream.WriteSingle(this.Temperature);

	}

	public override void DeSerializeForSave(BitStream stream) {
		base.DeSerializeForSave(stream);
		this.NextFuelConsumption = stream.ReadSingle();
		this._currentFuelTemp = stream.ReadSingle();
		this.Temperature = stream.ReadSingle();
	    // FuelPerSecond is not serialized, so it is taken again from the fuel in slot 0; the
	    // window's fuel percentage uses it.
	    var fuel = this.Storage.GetSlot(0);

	    if (fuel != null && fuel.StackSize > 0) {

	        var fuelComponent = fuel.GetComponent<ItemComponentFuel>();
	        this.FuelPerSecond = fuelComponent.BurnSpeed;

	    }
	}

}
