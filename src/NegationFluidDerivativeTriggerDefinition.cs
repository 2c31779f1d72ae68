using UnityEngine;
using ParadoxNotion.Design;

public class NegationFluidDerivativeTriggerDefinition : FluidDerivativeTriggerDefinition
{
	public EEntityEffectFluidModifierType ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;

	/// <summary>
	/// With the default bounds, every value except the float extremes satisfies the trigger.
	/// </summary>
	public float TriggerMinValue = float.MinValue;

	public float TriggerMaxValue = float.MaxValue;

	public float Value = 1;

	public NegationFluidDerivativeTriggerDefinition Clone()
	{
		NegationFluidDerivativeTriggerDefinition obj = new NegationFluidDerivativeTriggerDefinition();

		obj.ModifierType = this.ModifierType;
		obj.TriggerMinValue = this.TriggerMinValue;
		obj.TriggerMaxValue = this.TriggerMaxValue;
		obj.Value = this.Value;

		obj.EffectKey = this.EffectKey;
		obj.ApplyPositive = this.ApplyPositive;
		obj.ApplyNegative = this.ApplyNegative;
		obj.EffectRangeMin = this.EffectRangeMin;
		obj.EffectRangeMax = this.EffectRangeMax;
		obj.IsActive = this.IsActive;

		return obj;
	}

	/// <summary>
	/// Instance the entity effect that will be used by the game if this trigger activates.
	/// </summary>
	protected override void Initialise()
	{
		// The effect starts with zero amounts; Calculate sets the real amount for each value.
		EntityEffect = new EntityEffectFluid(
			EffectKey,
			ModifierType,
			0,
			0,
			false,
			ApplyPositive,
			ApplyNegative,
			EffectRangeMin,
			EffectRangeMax
			);

		CachedEvent = new EntityEventDataEntityEffect()
		{
			Type = EEntityFluidEventType.ApplyEntityEffect,
			Effect = EntityEffect
		};

		GroupContainer = new EntityEventGroup(CachedEvent);
	}

	public override bool SatisifedBy(float value)
	{
		// Both bounds are exclusive; a value equal to either one does not trigger.
		return value > TriggerMinValue && value < TriggerMaxValue;
	}

	public override void Calculate(float value)
	{
		// The effect amount is the distance below Value; for example Value 1 and fluid 0.25 gives
		// 0.75, and a fluid above Value gives a negative amount.
		EntityEffect.SetAmount(Value - value);
	}
}
