using System;
using System.Collections.Generic;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;

namespace Items.ItemGenerationTypes.Loot
{
    [SDKScript(Full = true)]
    public abstract class LootTreeNodeBase
    {
        [SerializeField, HideInInspector]
        public string Guid;
        
        //Chance the node will succeed.  Basically rather than a constant value of .25, input 4 and the node will drop
        //1 / FailsPerSuccess - so in the case of 4, drop chance for that node is 25%
        public float FailsPerSuccess = 0;
            
        public abstract void ExecuteLootRoll(HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData);

        [HideInInspector]
        public float ProbabilityCache;
        
        public float SiblingProbability = 1;

        /// <summary>
        /// A Guid is assigned only when empty, so existing ids survive later loads.
        /// </summary>
        public virtual void Validate()
        {
            if (string.IsNullOrEmpty(Guid))
            {
                Guid = System.Guid.NewGuid().ToString();
            }
        }
        
        public float GetSiblingProbability()
        {
            return this.SiblingProbability;
        }
        
        /// <summary>
        /// Zero or negative means the node always succeeds. A value of 4 gives 0.25, and 0.5 gives
        /// 2, which passes every roll.
        /// </summary>
        public float GetSuccessChance()
        {
            return (this.FailsPerSuccess <= 0) ? 1 : (1 / this.FailsPerSuccess);
        }
    }
}
