/*
 * Turns a world position into per-biome strengths for that grid cell. Initialize must run first:
 * it disables the manager when Data is missing and otherwise creates a grid from Data.GridSize and
 * GridScale. FillGenerateBiomeData reads each biome mapping's byte for the cell, then splits the
 * weights by blend mode: Overlay keeps its own value, Greedy values are scaled against their sum,
 * Normalize values share whatever greedy weight leaves, and any weight short of 1 goes to the base
 * biome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SDKScript(Full = false, InheritOveride = "LevelSingleton<BiomeManager>")]
public class BiomeManager : LevelSingleton<BiomeManager>
{
    public float LastInvalidationTime { get; set; }

    private HurtBiome _defaultFallbackBiome;

    /// <summary>
    /// Builds the fallback biome on first read and reuses it after that. It is only used when Data
    /// is missing or invalid.
    /// </summary>
    private HurtBiome DefaultFallbackBiome
    {
        get
        {
            if (this._defaultFallbackBiome == null)
            {
                this.ConstructFallbackBiome();
            }

            return this._defaultFallbackBiome;
        }
    }

    public BiomeManagerData Data;

    [SDKForceInclude]
    public GridManagerInt GridManager;
    public float GridScale = 1f;

    /// <summary>
    /// Scratch map reused by every fill and cleared at its start; it holds raw 0–1 values before
    /// blending.
    /// </summary>
    private Dictionary<HurtBiome, BiomeCellData.BiomeStrengthData> _tempCache = new Dictionary<HurtBiome, BiomeCellData.BiomeStrengthData>();
    void Awake()
    {
        this.Initialize();
    }

    public void Initialize()
    {
        if (this.Data == null)
        {
            Debug.LogError("Empty biome data, disabling");
            enabled = false;
            return;
        }

        if (this.GridManager == null)
        {
            // A GridManager assigned in the inspector is kept; one is only created when none is
            // set.
            this.GridManager = new GridManagerInt(this.Data.GridSize, this.GridScale);
        }
    }

    public void FillGenerateBiomeData(Vector2 position, BiomeCellData data)
    {
        if (data == null)
        {
            // The caller owns the BiomeCellData instance; nothing is allocated here.
            Debug.LogError("Cannot fill a null BiomeCellData - this is to prevent leaking!");
            return;
        }

        data.Result.Clear();

        // Missing or invalid data yields a single fallback biome at full strength, so callers
        // always get at least one entry.
        if (this.Data == null || !Data.IsValid())
        {
            data.Result.Add(DefaultFallbackBiome, new BiomeCellData.BiomeStrengthData(1f, HurtBiomeGridMapping.EBiomeBlendMode.Normalize));
            return;
        }

        // When no grid mappings exist, the base biome covers the cell alone at strength 1.
        if (this.Data.BiomeGridDictionary.Count == 0)
        {
            data.Result.Add(Data.BaseHurtBiome, new BiomeCellData.BiomeStrengthData(1f, HurtBiomeGridMapping.EBiomeBlendMode.Normalize));
            return;
        }


        this._tempCache.Clear();

        float totalGreedyWeight = 0;
        float totalNormalWeight = 0;

        // The 2D position is passed through x0z() before the lookup; every mapping is then read at
        // the same cell index. Biomes with no value at that cell are skipped.
        int gridIndex = this.GridManager.GetCell(position.x0z());
        foreach (var kvp in this.Data.BiomeGridDictionary)
        {
            HurtBiome biome = kvp.Key;
            HurtBiomeGridMapping gridMapping = kvp.Value;

            byte result;
            if(gridMapping.TryGetValue(gridIndex, out result))
            {
                // A stored byte maps to 0–1; 255 gives 1.0 and 51 gives 0.2.
                float val = result / 255f;

                if (gridMapping.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Greedy)
                {
                    totalGreedyWeight += val;
                    // The sum is held above zero, so the divisions below cannot divide by zero
                    // even when every stored value is 0.
                    totalGreedyWeight = Math.Max(float.Epsilon, totalGreedyWeight);
                }

                if (gridMapping.BlendMode == HurtBiomeGridMapping.EBiomeBlendMode.Normalize)
                {
                    totalNormalWeight += val;
                    totalNormalWeight = Math.Max(float.Epsilon, totalNormalWeight);
                }

                // Overlay entries are cached here too, but they add to neither total.
                this._tempCache.Add(biome, new BiomeCellData.BiomeStrengthData { BlendMode = gridMapping.BlendMode, Value = val });
            }
        }

        foreach(var cached in this._tempCache)
        {
            switch(cached.Value.BlendMode)
            {
                case HurtBiomeGridMapping.EBiomeBlendMode.Overlay:
                    data.Result.Add(cached.Key, new BiomeCellData.BiomeStrengthData(cached.Value.Value, HurtBiomeGridMapping.EBiomeBlendMode.Overlay));
                    break;
                case HurtBiomeGridMapping.EBiomeBlendMode.Normalize:
                {
                    // Normalize weights share what greedy biomes leave; with normal 0.2 and greedy
                    // 0.5, 0.2 becomes (0.2/0.2)*(1-0.5)=0.5.
                    data.Result.Add(cached.Key, new BiomeCellData.BiomeStrengthData((cached.Value.Value / totalNormalWeight) * (1f - totalGreedyWeight), HurtBiomeGridMapping.EBiomeBlendMode.Normalize));
                }
                break;
                case HurtBiomeGridMapping.EBiomeBlendMode.Greedy:
                {
                    // Each greedy value is divided by the greedy sum, so the greedy entries
                    // together come to 1. For example, 0.3 and 0.2 become 0.6 and 0.4.
                    data.Result.Add(cached.Key, new BiomeCellData.BiomeStrengthData(cached.Value.Value / totalGreedyWeight, HurtBiomeGridMapping.EBiomeBlendMode.Greedy));
                }
                break;
            }
        }

        // The base biome takes the weight that is left. With normal 0.2 and greedy 0.5, the sum is
        // 0.7, so the base biome gets 0.3. Overlay values do not count toward this sum.
        if(totalNormalWeight + totalGreedyWeight < 1f)
        {
            data.Result.Add(Data.BaseHurtBiome, new BiomeCellData.BiomeStrengthData(1f - (totalNormalWeight + totalGreedyWeight), HurtBiomeGridMapping.EBiomeBlendMode.Normalize));
        }
    }

    public bool IsValid()
    {
        if (this.Data == null)
        {
            return false;
        }

        return this.Data.IsValid();
    }

    /// <summary>
    /// The fallback carries a zero-amount continuous external-temperature effect and default skybox
    /// settings. Any earlier instance is destroyed before a new one is created.
    /// </summary>
    private void ConstructFallbackBiome()
    {
        Debug.Log("Created Fallback Biome as none was specified");
        if (this._defaultFallbackBiome != null)
        {
            DestroyObject(this._defaultFallbackBiome);
            Debug.LogWarning("Destroyed and recreated fallback biome - this shouldn't need to happen.");
        }

        this._defaultFallbackBiome = ScriptableObject.CreateInstance<HurtBiome>();
        this._defaultFallbackBiome.Components.Add(new ConstantBiomeEntityEffect() { Effect = new EntityEffectFluidBasic() { Amount = 0f, EffectType = EntityFluidEffectKeyDatabase.Instance.ExternalTemperature, ModifierType = EEntityEffectFluidModifierType.Continuous } });
        this._defaultFallbackBiome.Components.Add(new SkyboxSettings());
    }

    public void TranslateData(Vector2 amount)
    {
        // The world-space shift is turned into a grid offset first, then applied to every mapping
        // in Data.
        this.Data.TranslateAll(this.GridManager.GetOffset(amount));
    }
}
