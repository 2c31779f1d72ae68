/*
 * Stores a weight map per biome over a level grid, plus a base biome, and rewrites those maps in
 * place so biomes that overlap share each cell. Bake runs on proxy resolution. It first sums raw
 * weights per cell by blend mode, then rescales each Normalize and Greedy map against those sums,
 * and leaves Overlay maps untouched. The other methods clear, remove or shift the stored maps.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
[SDKScript(Full= true)]
[CreateAssetMenu(menuName = "Level/Biomes/Biome Manager Data")]
public class BiomeManagerData : ScriptableObject, IProxyResolutionCallback
{
    public HurtBiome BaseHurtBiome;
    public int GridSize = 40;
    public HurtBiomeGridDictionary BiomeGridDictionary = new HurtBiomeGridDictionary();

    public void Bake()
    {
        // For each cell index, First sums the Normalize weights and Second sums the Greedy
        // weights, both in raw byte units.
        var totals = new Dictionary<int, Pair<int>>();
        foreach (var biomePair in BiomeGridDictionary)
        {
            HurtBiomeGridMapping biome = biomePair.Value;
            if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Overlay)
                continue;
            foreach (var cell in biome)
            {
                int k = cell.Key;
                if (!totals.ContainsKey(k))
                    totals[k] = new Pair<int>(0, 0);
                if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Normalize)
                    totals[k].First += cell.Value;
                else if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Greedy)
                    totals[k].Second += cell.Value;
            }
        }
        foreach (var biomePair in BiomeGridDictionary)
        {
            HurtBiomeGridMapping biome = biomePair.Value;
            if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Overlay) continue;
            foreach (int index in totals.Keys)
            {
                // Cells this biome does not paint are skipped, so only its existing entries are
                // rescaled or dropped.
                if (!biome.ContainsKey(index)) continue;
                float first = totals[index].First;
                float second = totals[index].Second;
                if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Normalize)
                {
                    float available = Mathf.Clamp01(1f - second);
                    // With no Greedy weight at the cell, available is 1 and each Normalize entry
                    // becomes its share of the total: raw 100 and 50 give 100/150 and 50/150,
                    // stored as 170 and 85.
                    float weight = biome[index] / first * available;
                    byte scaled = (byte)Mathf.RoundToInt(weight * 255f);
                    // A weight that rounds to zero removes the cell instead of storing 0.
                    if (scaled > 0) biome[index] = scaled;
                    else biome.Remove(index);
                }
                else if (biome.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Greedy)
                {
                    // Greedy weights are split by their own sum: raw 150 and 50 give 0.75 and
                    // 0.25, stored as 191 and 64.
                    float weight = biome[index] / second;
                    byte scaled = (byte)Mathf.RoundToInt(weight * 255f);
                    if (scaled > 0) biome[index] = scaled;
                    else biome.Remove(index);
                }
            }
        }
    }

    public bool IsValid()
    {
        if (BaseHurtBiome == null)
            return false;
        return true;
    }

    public void Clear()
    {
        BiomeGridDictionary.Clear();
        BaseHurtBiome = null;
    }

    public void Clear(HurtBiome biome)
    {
        BiomeGridDictionary[biome].Clear();
    }

    public void ResolveProxyReferences()
    {
        Bake();
    }

    public void Remove(HurtBiome biome)
    {
        BiomeGridDictionary.Remove(biome);
    }

    public void TranslateAll(int gridOffset)
    {
        foreach (KeyValuePair<HurtBiome, HurtBiomeGridMapping> keyValuePair in BiomeGridDictionary)
            keyValuePair.Value.TranslateAll(gridOffset);
    }
}
