/*
 * Mask that passes a spawn event based on whether its XZ position lies in any listed biome:
 * Inclusive passes on a match, Exclusive on no match. Biome data is filled into a single static
 * buffer that every call overwrites.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

[SDKScript(Full = true)]
public class SpawnMutatorBiomeMask : IMutatorMask
{
    public enum InclusiveMode
    {
        Inclusive,
        Exclusive
    }

    public InclusiveMode Mode;
    public List<HurtBiome> Biomes = new List<HurtBiome>();

    /// <summary>
    /// Shared by every instance and refilled on each SatisfiedBy call, so its contents reflect only
    /// the most recent query.
    /// </summary>
    public static BiomeCellData CellData = new BiomeCellData();

    public bool SatisfiedBy(SpawnEventSourceData sourceData, HurtRandom random)
    {
        LevelSingleton<BiomeManager>.LevelInstance.FillGenerateBiomeData(sourceData.Position.xz(), CellData);

        bool matchesInclusiveBiome = false;

        // With an empty Biomes list nothing matches, so Inclusive rejects and Exclusive accepts
        // every event.
        foreach (var biome in Biomes)
        {
            if (CellData.Result.ContainsKey(biome))
            {
                matchesInclusiveBiome = true;
            }
        }

        if (Mode == InclusiveMode.Inclusive)
        {
            return matchesInclusiveBiome;
        }
        else
        {
            return !matchesInclusiveBiome;
        }
    }
    /// <summary>
    /// Biome names are joined with no separator and null entries are skipped, so a list of only
    /// nulls gives an empty string rather than "None".
    /// </summary>
    public override string ToString()
    {
        if (Biomes.Count == 0)
        {
            return "None";
        }
        StringBuilder builder = new StringBuilder();
        foreach (var biome in Biomes)
        {
            if (biome != null)
            {
                builder.Append(biome.name);
            }
        }

        return builder.ToString();
    }
}
