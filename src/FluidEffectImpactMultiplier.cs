/*
 * One impact multiplier entry. The proxy's ApplyImpactMultipliers adds value*Value to the value,
 * Compounding picks which pass applies it, and the two Apply flags skip it for positive or
 * negative values.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
[AOTClone(DoCopy = false)]
public class FluidEffectImpactMultiplier
{
    public float Value;
    public bool Compounding = true;
    public bool ApplyPositive = true;
    public bool ApplyNegative = true;
    public float MinValue = float.MinValue;
    public float MaxValue = float.MaxValue;


    public virtual FluidEffectImpactMultiplier Clone()
    {
    	FluidEffectImpactMultiplier mult = new FluidEffectImpactMultiplier();
		mult.Value = Value;
		mult.Compounding = Compounding;
		mult.ApplyPositive = ApplyPositive;
		mult.ApplyNegative = ApplyNegative;
    	mult.MinValue = MinValue;
    	mult.MaxValue = MaxValue;
    	return mult;
    }
}
