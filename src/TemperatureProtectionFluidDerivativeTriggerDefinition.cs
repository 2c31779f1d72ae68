/*
 * Derivative trigger that is always satisfied and turns the stat's value into a negative amount on
 * an effect for its target key. Initialise builds that effect once and wraps it in a cached event
 * group, and Calculate then only updates the amount. Clone copies the configuration together with
 * the current active flag.
 */
using System;
using ParadoxNotion.Design;

public class TemperatureProtectionFluidDerivativeTriggerDefinition : FluidDerivativeTriggerDefinition
{
    public float Offset;
    public EEntityEffectFluidModifierType ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;
    public float Coefficient = 1;

    public TemperatureProtectionFluidDerivativeTriggerDefinition() : base()
    {
    }

    public TemperatureProtectionFluidDerivativeTriggerDefinition Clone()
    {
        var instance = new TemperatureProtectionFluidDerivativeTriggerDefinition();
        instance.ModifierType = ModifierType;
        instance.Coefficient = this.Coefficient;
        instance.Offset = this.Offset;
        instance.EffectKey = this.EffectKey;
        instance.ApplyPositive = this.ApplyPositive;
        instance.ApplyNegative = this.ApplyNegative;
        instance.EffectRangeMin = this.EffectRangeMin;
        instance.EffectRangeMax = this.EffectRangeMax;
        instance.IsActive = this.IsActive;
        return instance;
    }

    protected override void Initialise()
    {
        // The effect starts with an amount of 0 and is left for Calculate to set.
        EntityEffect = new EntityEffectFluid(this.EffectKey, this.ModifierType, 0, 0, false, this.ApplyPositive, this.ApplyNegative, this.EffectRangeMin, this.EffectRangeMax);
        CachedEvent = new EntityEventDataEntityEffect() { Type = EEntityFluidEventType.ApplyEntityEffect, Effect = EntityEffect };
        GroupContainer = new EntityEventGroup(CachedEvent);
    }

    public override bool SatisifedBy(float value)
    {
        return true;
    }

    public override void Calculate(float value)
    {
        // Amount is -(1 - 1 / (value / 30 + 1)): a value of 0 gives 0, 30 gives -0.5 and 90 gives
        // -0.75, nearing -1 as the value grows. Offset and Coefficient are not used here.
        EntityEffect.SetAmount(-(1 - (1 / (((float)value) / 30.0f + 1))));
    }
}
