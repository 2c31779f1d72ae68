/*
 * Holds the blended biome strengths for one grid cell, which BiomeManager.FillGenerateBiomeData
 * fills. The struct constructor logs a NaN strength and stores 0 in its place.
 */
using System.Collections.Generic;
using Steamworks;
using uLink;
using UnityEngine;

[SDKScript(Full=true)]
public class BiomeCellData
{
    public struct BiomeStrengthData
    {
        public float Value;
        public HurtBiomeGridMapping.EBiomeBlendMode BlendMode;

        public BiomeStrengthData(float value, HurtBiomeGridMapping.EBiomeBlendMode blendMode)
        {
            if (float.IsNaN(value))
            {
                Debug.LogError("Creating BiomeStrengthData entry with NaN strength!");
                value = 0.0f;
            }

            this.Value = value;
            this.BlendMode = blendMode;
        }
    }

    /// <summary>
    /// Keyed by biome, so each biome can appear at most once per cell; Dictionary.Add throws on a
    /// repeated key.
    /// </summary>
    public Dictionary<HurtBiome, BiomeStrengthData> Result = new Dictionary<HurtBiome, BiomeStrengthData>();
}
