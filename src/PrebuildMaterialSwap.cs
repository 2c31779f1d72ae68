/*
 * As a level prebuild step, also run from the context menu, this replaces every use of Original on
 * scene mesh renderers. The replacement depends on the biome grid cell at each renderer's
 * position, with Fallback when nothing matches. For each slot it picks the painted biome with the
 * highest weight that has a replacement, lets the base biome override that choice when the painted
 * weight is low, and writes the edited array back to the renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class PrebuildMaterialSwap : MonoBehaviour, ILevelPreBuildStepCallback
{
    [Serializable]
    public struct MaterialBiomePair
    {
        public HurtBiome Biome;
        public Material Material;
    }

    public Material Original; // Material to replace
    public List<MaterialBiomePair> Replacements; // Which materials are used in which biomes
    public Material Fallback; // If no match is found instead of "Original"

    [ContextMenu("Run prebuild step")]
    public void OnLevelPreBuildStep()
    {
        MeshRenderer[] renderers = UnityEngine.GameObject.FindObjectsOfType<MeshRenderer>();
        foreach (MeshRenderer r in renderers)
        {
            Material[] materials = r.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                Material material = materials[i];

                if (material != Original)
                {
                    continue;
                }

                BiomeManager biomeManagerSingleton = LevelSingleton<BiomeManager>.LevelInstance;

                // With no biome manager in the level, every matching slot gets Fallback.
                if(biomeManagerSingleton == null)
                {
                    materials[i] = Fallback;
                    continue;
                }

                if(biomeManagerSingleton.GridManager == null)
                {
                    // The grid is built from the level's biome data on first need so that GetCell
                    // can be used.
                    biomeManagerSingleton.GridManager = new GridManagerInt(biomeManagerSingleton.Data.GridSize, biomeManagerSingleton.GridScale);
                }

                var isFound = false;
                byte highestWeight = 0;
                byte totalWeight = 0;
                var mCell = biomeManagerSingleton.GridManager.GetCell(r.transform.position);
                foreach (var kv in biomeManagerSingleton.Data.BiomeGridDictionary)
                {
                    HurtBiome biome = kv.Key;
                    HurtBiomeGridMapping data = kv.Value;
                    // A missing cell entry reads as weight 0 and that biome is skipped.
                    data.TryGetValue(mCell, out byte weight);
                    totalWeight += weight;

                    if (weight == 0)
                    {
                        continue;
                    }

                    foreach (MaterialBiomePair pair in Replacements)
                    {
                        // The strict comparison means that on equal weights the first biome seen
                        // keeps the slot.
                        if (pair.Biome == biome && weight > highestWeight)
                        {
                            highestWeight = weight;
                            materials[i] = pair.Material;
                            isFound = true;
                        }
                    }
                }

                // The base biome holds the rest of the weight; its replacement wins when that rest is
                // more than all painted biomes together, i.e. when their total is below 128.
                if (byte.MaxValue - totalWeight > totalWeight)
                {
                    // With painted weights of 60 and 40 the total is 100 and 155 > 100, so the
                    // base biome's material replaces the pick for the 60 biome; if the base biome
                    // has no pair, that pick stays.
                    foreach (MaterialBiomePair pair in Replacements)
                    {
                        if (pair.Biome == biomeManagerSingleton.Data.BaseHurtBiome)
                        {
                            materials[i] = pair.Material;
                            isFound = true;
                        }
                    }
                }

                // Fallback is used only when nothing matched, so a replacement whose material is
                // Original itself still counts as found.
                if (materials[i] == Original && !isFound)
                {
                    materials[i] = Fallback;
                }
            }

            // sharedMaterials returns a copy of the array, so the changes reach the renderer only
            // when the array is assigned back here.
            r.sharedMaterials = materials;
        }
    }
}
