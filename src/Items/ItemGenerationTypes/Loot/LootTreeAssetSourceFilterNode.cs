/*
 * Node that forwards a roll to another LootTree only when the source's level lies in the inclusive
 * range LevelMin to LevelMax and its rarity passes RarityMask. It never consults its own success
 * chance.
 */
using System.Collections.Generic;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;

namespace Items.ItemGenerationTypes.Loot
{
    public class LootTreeAssetSourceFilterNode : LootTreeNodeBase
    {
        public float LevelMin = 0;
        /// <summary>
        /// The default upper bound of float.MaxValue leaves the level unbounded above.
        /// </summary>
        public float LevelMax = float.MaxValue;
        public RarityMask RarityMask = new RarityMask();
        
        public LootTree LootTree = null;

        public override void ExecuteLootRoll(HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData)
        {
            if (!Mathfx.BetweenInclusive(sourceData.Level, this.LevelMin, this.LevelMax))
            {
                return;
            }

            if (!this.RarityMask.SatisfiedBy(sourceData.Rarity))
            {
                return;
            }
            
            if (this.LootTree != null)
            {
                this.LootTree.ExecuteLootRoll(random, items, sourceData);
            }
        }
    }
}
