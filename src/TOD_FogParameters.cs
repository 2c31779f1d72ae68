/*
 * Serializable set of fog values: colours marked LerpColor, fractions limited to 0 to 1 and marked
 * Percent, a height scattering falloff of up to 64 marked Reload, and unbounded height bias and
 * fog distance fields.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

[SDKScript(Full = true)]
[Serializable]
public class TOD_FogParameters {
    
    [LerpColor]
    public Color DistanceColor;
    
    [LerpColor]
    public Color HeightColor;
    
    [Range(0.0f, 1.0f), Percent]
    public float Height;
    
    [Range(0.0f, 1.0f), Percent]
    public float HeightDensity;
    
    [Range(0.0f, 1.0f), Percent]
    public float StartDistance;
    
    [LerpColor]
    public Color HeightScatteringColor;
    
    [Range(0.0f, 1.0f), Percent]
    public float HeightScattering;
    
    [Range(0.0f, 64.0f), Reload]
    public float HeightScatteringFalloff;

    /// <summary>
    /// Blended by TOD_FogParametersStack like the fields above.
    /// </summary>
    public float HeightBias;

    public float StartFogDistance;

    public float EndFogDistance;

    public float SkyboxFog;
}
