using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Turns a fluid value into an entity effect that pulls it toward a configured Value. The trigger
/// applies only while the fluid stays strictly between TriggerMinValue and TriggerMaxValue.
/// Initialise builds the effect, the cached event and the event group. Calculate then rewrites the
/// effect's amount each time.
/// </summary>
public class NegationFluidDerivativeTriggerDefinition : FluidDerivativeTriggerDefinition
{
	public EEntityEffectFluidModifierType ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;

	public float TriggerMinValue = float.MinValue;

	public float TriggerMaxValue = float.MaxValue;

	public float Value = 1;

	/// <summary>
	/// Copies only configuration fields; EntityEffect and the cached event are not copied, so the
	/// clone needs its own Initialise.
	/// </summary>
	public NegationFluidDerivativeTriggerDefinition Clone()
	{
		NegationFluidDerivativeTriggerDefinition clone = new NegationFluidDerivativeTriggerDefinition();

		clone.ModifierType = this.ModifierType;
		clone.TriggerMinValue = this.TriggerMinValue;
		clone.TriggerMaxValue = this.TriggerMaxValue;
		clone.Value = this.Value;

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

	/// <summary>
	/// Both bounds are exclusive, so a value equal to either limit does not trigger. The defaults
	/// admit every finite value.
	/// </summary>
	public override bool SatisifedBy(float value)
	{
		return value > TriggerMinValue && value < TriggerMaxValue;
	}

	public override void Calculate(float value)
	{
		// The amount is the gap to the target. With Value 1 and a fluid value of 0.3 it is 0.7;
		// with a fluid value of 1.4 it is -0.4.
		EntityEffect.SetAmount(Value - value);
	}
}
