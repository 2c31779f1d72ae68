/*
 * A single recipe: an output generator and stack size, a material list that can gain extra rolled
 * materials once, and an optional upgrade source and post-upgrade mutator. GenerateItem creates
 * the output. When a nested generator is set, it also places a blueprint for the nested item into
 * the output's item storage. The stream methods carry no data.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[Serializable]
[SDKScript]
public class RecipeDefinition : ICraftable
{
    public ItemGeneratorAsset Generator;

    public int StackSizeOutput = 1;

    /// <summary>
    /// Cost per item; Crafter multiplies it by the craft count when checking.
    /// </summary>
    public List<LootConfigSimple> Materials = new List<LootConfigSimple>();

    public LootTree AdditionalMaterials;

    public ItemGeneratorAsset NestedItemGenerator;

    public bool DisplayNestedItemGenerator = true;

    public ItemGeneratorDynamicAsset UpgradeSource;

    public ItemObjectMutatorStack PostUpgradeMutator;

    private bool _additionalCostCalculated;

    public RecipeDefinition()
    {
    }

    public List<LootConfigSimple> GetCraftingMaterials()
    {
        // Additional materials are rolled into Materials on the first call only, so the result
        // stays fixed for this instance afterwards.
        if (!this._additionalCostCalculated && this.AdditionalMaterials != null)
        {
            this.AdditionalMaterials.ExecuteLootRoll(HurtRandom.Global, this.Materials, SpawnEventSourceData.Default);
            this._additionalCostCalculated = true;
        }
        return this.Materials;
    }

    public ItemGeneratorAsset GetGeneratorAsset()
    {
        // Display uses the nested item when DisplayNestedItemGenerator is set and a nested
        // generator exists; otherwise it uses the output generator.
        return (!this.DisplayNestedItemGenerator ? this.Generator : this.NestedItemGenerator ?? this.Generator);
    }

    public ItemObject GenerateItem()
    {
        ItemObject itemObject = Singleton<GlobalItemManager>.Instance.CreateItem(this.Generator, this.StackSizeOutput);
        if (this.NestedItemGenerator == null)
        {
            return itemObject;
        }
        ItemComponentItemStorage itemStorage = itemObject.GetComponent<ItemComponentItemStorage>(false);
        // An output with no item storage component is returned without the blueprint.
        if (itemStorage != null)
        {
            itemStorage.GiveItem(ItemComponentBlueprintStorage.GenerateBlueprintForItem(Singleton<GlobalItemManager>.Instance.CreateItem(this.NestedItemGenerator, 1), new SpawnEventSourceData?(SpawnEventSourceData.Default), null), itemObject, false);
        }
        return itemObject;
    }

    public ItemGeneratorDynamicAsset GetUpgradeSource()
    {
        return this.UpgradeSource;
    }

    public int GetStackSize()
    {
        return this.StackSizeOutput;
    }

    public ItemObjectMutatorStack GetPostUpgradeMutator()
    {
        return this.PostUpgradeMutator;
    }

    public bool SatisfiesSearch(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return true;
        }
        s = s.ToUpperInvariant();
        // A case-insensitive match against the translated name of the output generator, not the
        // nested one.
        if (LocalizationUtilities.TryTranslation(this.Generator.DataProvider.NameKey).ToUpperInvariant().Contains(s))
        {
            return true;
        }
        return false;
    }

    public string GetItemNameKey()
    {
        // The name prefers the nested item when one is set.
        return (this.NestedItemGenerator ?? this.Generator).DataProvider.NameKey;
    }

    public void ReadFromStream(uLink.BitStream stream)
    {
    }

    public void WriteToStream(uLink.BitStream stream)
    {
    }
}
