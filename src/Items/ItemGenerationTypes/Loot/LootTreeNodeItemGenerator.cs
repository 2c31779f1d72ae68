/*
 * Leaf node that may add one stack of an item to the plan list. It rolls its success chance,
 * scales the configured stack range by LevelScaler at the source level and picks a count. That
 * count is then added to an existing stackable entry for the same asset, or appended as a new
 * plan.
 */
using System;
using System.Collections.Generic;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;

namespace Items.ItemGenerationTypes.Loot
{
    public class LootTreeNodeItemGenerator : LootTreeNodeBase
    {
        public ItemGeneratorAsset LootResult = null;
        
        public bool DropAsBlueprint = false;

        [TOD_Min(0)] 
        public int MinStack = 1;
        
        [TOD_Min(0)] 
        public int MaxStack = 1;
        
        public AnimationCurve LevelScaler = AnimationCurve.Linear(0, 1, 1, 1);
        
        public override void ExecuteLootRoll(HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData)
        {
            // Proceeds when the success chance is at least the roll; with FailsPerSuccess 4 the
            // chance is 0.25, so any roll above 0.25 drops nothing.
            if (GetSuccessChance() < random.NextF(1))
            {
                return;
            }
            
            float scaleFromLevel = LevelScaler.Evaluate(sourceData.Level);
            // Example: MinStack 2, MaxStack 4 and a curve value of 1.5 give a scaled range of 3 to
            // 6; the default curve evaluates to 1 and leaves the range as configured.
            int minStack = Mathf.RoundToInt(this.MinStack * scaleFromLevel);
            int maxStack = Mathf.RoundToInt(this.MaxStack * scaleFromLevel);
            if (LootResult == null || MinStack < 0 || MaxStack <= 0)
            {
                return;
            }
            
            int rng = random.Range(minStack, maxStack);
            
            // Blueprint and non-stackable drops are never merged; otherwise the first entry with
            // the same asset absorbs the whole count.
            if (!DropAsBlueprint && LootResult.IsStackable())
            {
                for (int i = 0; i < items.Count; i++)
                {
                    LootConfigSimple item = items[i];
                    if (item.Item == LootResult)
                    {
                        item.Count += rng;
                        rng = 0;
                        break;
                    }
                }
            }

            // Only a positive remaining count is appended, so a merged or non-positive roll adds
            // no entry.
            if (rng > 0)
            {
                items.Add(new LootConfigSimple()
                {
                    AsBlueprint = this.DropAsBlueprint,
                    Count = rng,
                    Item = LootResult,
                });
            }
        }

        public override string ToString()
        {
            if (LootResult == null)
            {
                return string.Format("I: None Selected ({0}-{1}) P({2}) RC:(1/{3:F})", MinStack, MaxStack, SiblingProbability, ProbabilityCache);
            }
            return string.Format("I: {0} ({1}-{2}) P({3}) RC:(1/{4:F})", LootResult.name, MinStack, MaxStack, SiblingProbability, ProbabilityCache);
        }
    }
}
