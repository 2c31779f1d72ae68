/*
 * Holds one fluid entity effect, wrapped in an apply-effect event and an event group, and sets its
 * amount from an input value. SatisifedBy accepts a value only when it lies strictly between the
 * two trigger bounds. Calculate sets the amount to (value + Offset) * Coefficient. Initialise must
 * run before Calculate, because Calculate writes into the effect that Initialise builds. Clone
 * copies the settings but not the built effect or event.
 */
using ParadoxNotion.Design;

public class CoefficientFluidDerivativeTriggerDefinition : FluidDerivativeTriggerDefinition
{
	public float Offset;

	public EEntityEffectFluidModifierType ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;

	public float TriggerMinValue = float.MinValue;

	public float TriggerMaxValue = float.MaxValue;

	public float Coefficient = 1f;

	public CoefficientFluidDerivativeTriggerDefinition Clone()
	{
		return new CoefficientFluidDerivativeTriggerDefinition
		{
			ModifierType = ModifierType,
			TriggerMinValue = TriggerMinValue,
			TriggerMaxValue = TriggerMaxValue,
			Coefficient = Coefficient,
			Offset = Offset,
			EffectKey = EffectKey,
			ApplyPositive = ApplyPositive,
			ApplyNegative = ApplyNegative,
			EffectRangeMin = EffectRangeMin,
			EffectRangeMax = EffectRangeMax,
			IsActive = IsActive
		};
	}

	protected override void Initialise()
	{
		EntityEffect = new EntityEffectFluid(EffectKey, ModifierType, 0f, 0f, false, ApplyPositive, ApplyNegative, EffectRangeMin, EffectRangeMax);
		CachedEvent = new EntityEventDataEntityEffect
		{
			Type = EEntityFluidEventType.ApplyEntityEffect,
			Effect = EntityEffect
		};
		GroupContainer = new EntityEventGroup(CachedEvent);
	}

	public override bool SatisifedBy(float value)
	{
		// Both bounds are exclusive, so a value equal to TriggerMinValue or TriggerMaxValue fails.
		return value > TriggerMinValue && value < TriggerMaxValue;
	}

	public override void Calculate(float value)
	{
		// With value 4, Offset 1 and Coefficient 2, the amount is (4 + 1) * 2 = 10.
		EntityEffect.SetAmount((value + Offset) * Coefficient);
	}
}
