/*
 * Converts an armor value into an impact multiplier effect. This trigger applies at every value.
 * Initialise builds the effect and its cached event group, and Calculate then resets the effect's
 * amount from the current value.
 */
using UnityEngine;
using ParadoxNotion.Design;

public class StandardArmorTriggerDefinition : FluidDerivativeTriggerDefinition
{
	public StandardArmorTriggerDefinition Clone()
	{
		StandardArmorTriggerDefinition clone = new StandardArmorTriggerDefinition();
		
		clone.EffectKey = this.EffectKey;
		clone.ApplyPositive = this.ApplyPositive;
		clone.ApplyNegative = this.ApplyNegative;
		clone.EffectRangeMin = this.EffectRangeMin;
		clone.EffectRangeMax = this.EffectRangeMax;
		clone.IsActive = this.IsActive;
		
		return clone;					
	}

	/// <summary>
	/// Instance the entity effect that will be used by the game if this trigger activates.
	/// </summary>
	protected override void Initialise()
	{
		EntityEffect = new EntityEffectFluid(
			EffectKey,
			EEntityEffectFluidModifierType.ImpactMultiplier,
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
		// Accepts any value, so Calculate runs for every reading.
		return true;
	}

	public override void Calculate(float value)
	{
		// This treats the value as a percentage and yields 100/value − 1. For example, 50 gives 1
		// and 100 gives 0. A value of 0 divides to float infinity.
		value *= .01f;
		value = 1f / value;
		value--;

		EntityEffect.SetAmount(value);
	}
}
