/*
 * Serializable settings that pair a source effect key with OneOverX and two multipliers defaulting
 * to 1.
 */
using System;

[Serializable]
[SDKScript(Full = true)]
public class StatBoundAttackEffect
{
    public EntityFluidEffectKey SourceEffectKey;
    public bool OneOverX = false;
    public float PreMultiplier = 1f;
    public float PostMultiplier = 1f;
}
