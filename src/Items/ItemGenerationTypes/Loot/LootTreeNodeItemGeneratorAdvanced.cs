/*
 * Variant of the item generator leaf whose stack size comes from an IMutatorGenerator fed the
 * source data and random, instead of a level-scaled range. The success roll, merging into a
 * matching stackable entry and appending follow the same steps.
 */
using System.Collections.Generic;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;

namespace Items.ItemGenerationTypes.Loot
{
    public class LootTreeNodeItemGeneratorAdvanced : LootTreeNodeBase
    {
        public ItemGeneratorAsset LootResult = null;

        public IMutatorGenerator<float> StackSize = null;
        
        public bool DropAsBlueprint = false;

        public override void ExecuteLootRoll(HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData)
        {
            if (GetSuccessChance() < random.NextF(1))
            {
                return;
            }
            
            // A missing StackSize generator yields 0, which the check below turns into no drop.
            float stackSizeFloat = StackSize != null ? StackSize.GenerateValue(sourceData, random) : 0;

            // Rounded to the nearest integer: 2.4 becomes 2, and 0.4 becomes 0 and drops nothing.
            int stackSize = Mathf.RoundToInt(stackSizeFloat);
            if (LootResult == null || stackSize <= 0)
            {
                return;
            }
            
            // Same merge rule: only non-blueprint stackable results fold into the first matching
            // entry.
            if (!DropAsBlueprint && LootResult.IsStackable())
            {
                for (int i = 0; i < items.Count; i++)
                {
                    LootConfigSimple item = items[i];
                    if (item.Item == LootResult)
                    {
                        item.Count += stackSize;
                        stackSize = 0;
                        break;
                    }
                }
            }

            if (stackSize > 0)
            {
                items.Add(new LootConfigSimple()
                {
                    AsBlueprint = this.DropAsBlueprint,
                    Count = stackSize,
                    Item = LootResult,
                });
            }
        }
        
        /// <summary>
        /// Debug label with the asset name, sibling probability and cached probability.
        /// </summary>
        public override string ToString()
        {
            if (LootResult == null)
            {
                return string.Format("I: None Selected ({0}-{1}))", SiblingProbability, ProbabilityCache);
            }
            return string.Format("I: {0} P({1}) RC:(1/{2:F})", LootResult.name, SiblingProbability, ProbabilityCache);
        }
    }
}
