using System;
using UnityEngine;

/// <summary>
/// Derives an equilibrium effect whose target and chase speed come from a derived value while that
/// value is strictly inside the trigger range.
/// </summary>
public class EquilibriumFluidDerivativeTriggerDefinition : FluidDerivativeTriggerDefinition
{
    //frequently applied: The min and max value the effect is active for.
    //rarley applied: The eqilibirum target for ChaseSpeed to move towards
    //occasionally applied: How quickly the value goes towards target.

    public float TriggerMinValue = float.MinValue;
    public float TriggerMaxValue = float.MaxValue;

    public float ChaseSpeed = 0.1f;

    //rarley redefined fields
    public float EqualibriumTarget;
    public bool UseDerivedValueAsTarget;    //rarely used
    public bool UseDerivedValueAsChaseSpeedMultiplier;
    
    public EquilibriumFluidDerivativeTriggerDefinition()
    {

    }

    public EquilibriumFluidDerivativeTriggerDefinition Clone()
    {
        EquilibriumFluidDerivativeTriggerDefinition trigger = new EquilibriumFluidDerivativeTriggerDefinition();

        trigger.TriggerMinValue = TriggerMinValue;
        trigger.TriggerMaxValue = TriggerMaxValue;
        trigger.ChaseSpeed = ChaseSpeed;
        trigger.EqualibriumTarget = EqualibriumTarget;
        trigger.UseDerivedValueAsTarget = UseDerivedValueAsTarget;
        trigger.UseDerivedValueAsChaseSpeedMultiplier = UseDerivedValueAsChaseSpeedMultiplier;
        trigger.EffectKey = EffectKey;
        trigger.ApplyPositive = ApplyPositive;
        trigger.ApplyNegative = ApplyNegative;
        trigger.EffectRangeMin = EffectRangeMin;
        trigger.EffectRangeMax = EffectRangeMax;
        trigger.IsActive = IsActive;
        return trigger;
    }

    protected override void Initialise()
    {

        //Effect starts off with a value of 0 and a velocity of 0
        EntityEffect = new EntityEffectFluid(
            EffectKey,
            EEntityEffectFluidModifierType.Equalibrium,
            0,
            0,
            false,
            ApplyPositive, 
            ApplyNegative, 
            EffectRangeMin, 
            EffectRangeMax);

        CachedEvent = new EntityEventDataEntityEffect
                      {
                      	Type = EEntityFluidEventType.ApplyEntityEffect,
                      	Effect = EntityEffect
                      };

        GroupContainer = new EntityEventGroup(CachedEvent);   //group is just used to store multiple event data types
    }

    public override bool SatisifedBy(float value)
    {
        // Exclusive bounds, unlike the inclusive checks in FluidEventTriggerDefinition.
        return value > TriggerMinValue && value < TriggerMaxValue;
    }

    public override void Calculate(float value)
    {
        float target = UseDerivedValueAsTarget ? value : EqualibriumTarget;
        EntityEffect.SetAmount(target);

        // Example: ChaseSpeed 0.1 with a derived value of 4 gives speed 0.4; a negative derived
        // value gives a negative speed.
        float speed = UseDerivedValueAsChaseSpeedMultiplier ? ChaseSpeed * value : ChaseSpeed;
        EntityEffect.SetAmount2(speed);
    }
}
