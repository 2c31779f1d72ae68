/*
 * A group of alternative recipes that share one output generator; CurrentIndex picks which
 * Recipe's materials and stack size apply. Crafter sets CurrentIndex from the client's sub-index
 * before checking and crafting, and the stream methods carry that index as an Int32. Extra rolled
 * materials are applied to every alternative the first time materials are requested.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[Serializable]
[SDKScript]
public class RecipeDefinitionGroup : ICraftable
{
    /// <summary>
    /// Backing index, clamped on both get and set.
    /// </summary>
    private int __currentIndex;

    public ItemGeneratorAsset Generator;

    public ItemGeneratorAsset NestedItemGenerator;

    public List<RecipeDefinitionGroup.Recipe> Recipes = new List<RecipeDefinitionGroup.Recipe>();

    public bool DisplayNestedItemGenerator = true;

    public ItemGeneratorDynamicAsset UpgradeSource;

    public ItemObjectMutatorStack PostUpgradeMutator;

    private bool _additionalCostCalculated;

    public int CurrentIndex
    {
        set
        {
            this.__currentIndex = value;
            // The bounds passed to the clamp are 0 and Recipes.Count - 1.
            this.__currentIndex = Mathfx.Clamp(this.__currentIndex, 0, this.Recipes.Count - 1);
        }
        get
        {
            // Clamping again on read covers the Recipes list changing size after the index was
            // set.
            this.__currentIndex = Mathfx.Clamp(this.__currentIndex, 0, this.Recipes.Count - 1);
            return this.__currentIndex;
        }
    }

    public RecipeDefinitionGroup()
    {
    }

    public List<LootConfigSimple> GetCraftingMaterials()
    {
        if (!this._additionalCostCalculated)
        {
            // Rolls extra materials for every alternative on the first call, not just the current
            // one; later calls reuse those results.
            for (int i = 0; i < this.Recipes.Count; i++)
            {
                RecipeDefinitionGroup.Recipe recipe = this.Recipes[i];
                if (recipe.AdditionalMaterials != null)
                {
                    recipe.AdditionalMaterials.ExecuteLootRoll(HurtRandom.Global, recipe.Materials, SpawnEventSourceData.Default);
                }
            }
            this._additionalCostCalculated = true;
        }
        // Returns the current alternative's own list.
        return this.Recipes[this.CurrentIndex].Materials;
    }

    public ItemGeneratorAsset GetGeneratorAsset()
    {
        return (!this.DisplayNestedItemGenerator ? this.Generator : this.NestedItemGenerator ?? this.Generator);
    }

    public ItemObject GenerateItem()
    {
        // The stack size comes from the current alternative.
        ItemObject itemObject = Singleton<GlobalItemManager>.Instance.CreateItem(this.Generator, this.GetStackSize());
        if (this.NestedItemGenerator == null)
        {
            return itemObject;
        }
        ItemComponentItemStorage itemStorage = itemObject.GetComponent<ItemComponentItemStorage>(false);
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
        return this.Recipes[this.CurrentIndex].StackSizeOutput;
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
        if (LocalizationUtilities.TryTranslation(this.Generator.DataProvider.NameKey).ToUpperInvariant().Contains(s))
        {
            return true;
        }
        return false;
    }

    public string GetItemNameKey()
    {
        return (this.NestedItemGenerator ?? this.Generator).DataProvider.NameKey;
    }

    public void ReadFromStream(uLink.BitStream stream)
    {
        // The incoming index is clamped through the setter.
        this.CurrentIndex = stream.ReadInt32();
    }

    public void WriteToStream(uLink.BitStream stream)
    {
        stream.WriteInt32(this.CurrentIndex);
    }

    public RecipeDefinition GetFirstDefinition()
    {
        // Builds a standalone RecipeDefinition from the first alternative, with the same output
        // generator, its materials (an empty list if they are null) and its stack size. The nested
        // generator, upgrade source and mutator are not copied. Returns null when there is no
        // first recipe.
        if (this.Recipes.Count == 0 || this.Recipes[0] == null)
        {
            return null;
        }
        return new RecipeDefinition()
        {
            Generator = this.Generator,
            Materials = (this.Recipes[0].Materials == null ? new List<LootConfigSimple>() : this.Recipes[0].Materials),
            StackSizeOutput = this.Recipes[0].StackSizeOutput
        };
    }

    /// <summary>
    /// One alternative, with its own per-item materials, an optional extra material roll and an
    /// output stack size.
    /// </summary>
    [Serializable]
    public class Recipe
    {
        public LootTree AdditionalMaterials;

        public int StackSizeOutput = 1;

        public List<LootConfigSimple> Materials = new List<LootConfigSimple>();

        public Recipe()
        {
        }
    }
}
