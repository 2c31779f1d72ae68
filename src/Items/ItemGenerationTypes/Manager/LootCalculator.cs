/*
 * Scene-wide service that turns loot trees into items in two phases. First a tree or node roll
 * fills a list of LootConfigSimple plans, then ExecuteLootGenerationPlan turns each plan into
 * items. It reuses its own lists and one HurtRandom across calls, so RollConfig hands back the
 * same list instance every time and each later call overwrites it. Stackable items are created in
 * bulk; others are made one at a time, optionally filled with nested loot or turned into a
 * blueprint.
 */
using System;
using System.Collections.Generic;
using Items.ItemGenerationTypes.Loot;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Items.ItemGenerationTypes.Manager
{   
    public class LootCalculator : HurtMonoBehavior
    {
        /// <summary>
        /// Assigned in Start, so it is null until this component has started.
        /// </summary>
        public static LootCalculator Instance;

        private readonly HurtRandom _randomGenerator = new HurtRandom();
        private readonly List<ItemObject> _resultList = new List<ItemObject>();
        /// <summary>
        /// The child buffers are non-empty only while a parent item's nested loot is being built,
        /// and that state is the guard against a second nesting level.
        /// </summary>
        private readonly List<ItemObject> _childItemsResultList = new List<ItemObject>();
        private readonly List<LootConfigSimple> _childItemsPlanList = new List<LootConfigSimple>();
        private readonly List<LootConfigSimple> _planList = new List<LootConfigSimple>();

        public void Start()
        {
            Instance = this;
        }

        public List<ItemObject> RollConfig(LootTree config, SpawnEventSourceData sourceData, bool forceBlueprints = false)
        {
            // Clearing here discards the contents of any list returned by an earlier call; a null
            // tree leaves the list empty.
            _resultList.Clear();
            _planList.Clear();

            if (config != null)
            {
                config.ExecuteLootRoll(_randomGenerator, _planList, sourceData);
            }

            for (int i = 0; i < _planList.Count; i++)
            {
                LootConfigSimple plan = _planList[i];

                // forceBlueprints marks every plan before generation, so non-stackable items come
                // out as blueprints.
                if (forceBlueprints)
                {
                    plan.AsBlueprint = true;
                }

                ExecuteLootGenerationPlan(plan,_resultList, sourceData, _randomGenerator);
            }

            return _resultList;
        }
        
        /// <summary>
        /// Appends to the caller's buffer without clearing it and returns that same buffer; plans
        /// go into a pooled list instead of the shared plan buffer.
        /// </summary>
        public List<ItemObject> RollNode(LootTreeNodeBase config, SpawnEventSourceData sourceData, List<ItemObject> resultBuffer, bool forceBlueprints = false)
        {
            List<ItemObject> results = resultBuffer;
            
            List<LootConfigSimple> plans = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<LootConfigSimple>>();
            // A pooled instance may still hold old entries.
            plans.Clear();
            
            if (config != null)
            {
                config.ExecuteLootRoll(_randomGenerator, plans, sourceData);
            }

            for (int i = 0; i < plans.Count; i++)
            {
                LootConfigSimple plan = plans[i];

                if (forceBlueprints)
                {
                    plan.AsBlueprint = true;
                }

                ExecuteLootGenerationPlan(plan,results, sourceData, _randomGenerator);
            }
            
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(plans);

            return results;
        }

        private void ExecuteLootGenerationPlan(LootConfigSimple plan, List<ItemObject> outputList, SpawnEventSourceData sourceData, HurtRandom random)
        {
            // Stackable path: AsBlueprint and ChildItemsTree are not read, and the whole Count
            // goes with the output list to CreateItemWithStackOverflow.
            if (plan.Item.DataProvider.MaxStackSize > 1)
            {
                // Spawn data is handed to generators that accept it before the item is created.
                if (plan.Item is IItemGenTakesSpawnSourceData)
                {
                    ((IItemGenTakesSpawnSourceData)plan.Item).SetSpawnEvent(sourceData);
                }
				Singleton<GlobalItemManager>.Instance.CreateItemWithStackOverflow(plan.Item, outputList, plan.Count);    
            }
            else
            {
                ItemComponentBlueprintGenerationData recipeToUse = null;
                if (plan.AsBlueprint)
                {
                    // A blueprint plan needs this component on the generator; without it the plan
                    // yields nothing.
                    recipeToUse = plan.Item.GetComponent<ItemComponentBlueprintGenerationData>(false);
                    if (recipeToUse == null)
                    {
                        Debug.Log("Can't drop blueprint for item, recipe builder not configured " + plan.Item.DataProvider.NameKey);
                        return;
                    }
                }

                if (plan.Item is IItemGenTakesSpawnSourceData)
                {
                    ((IItemGenTakesSpawnSourceData) plan.Item).SetSpawnEvent(sourceData);
                }
                    
                // This branch creates one item per plan; Count is not read here.
                ItemObject item = Singleton<GlobalItemManager>.Instance.CreateItem(plan.Item);
                
                //Handle children
                if (plan.ChildItemsTree != null)
                {
                    // Without internal storage the newly created item is not added to the output.
                    ItemComponentItemStorage itemStorage = item.GetComponent<ItemComponentItemStorage>(false);
                    if (itemStorage == null)
                    {
                        Debug.Log("Item must have internal storage configured to allow nested items");
                        return;
                    }
                    
                    //Don't allow nested
                    if (_childItemsPlanList.Count > 0 || _childItemsResultList.Count > 0)
                    {
                        Debug.Log("Double nested loot configs found, aborting ");
                        return;
                    }
                    
                    // Child plans go through this same method into the child buffers, which are
                    // now non-empty. A non-stackable child plan with its own tree therefore hits
                    // the guard above and is skipped.
                    plan.ChildItemsTree.ExecuteLootRoll(random, _childItemsPlanList, sourceData);
                    for (int i = 0; i < _childItemsPlanList.Count; i++)
                    {
                        var childPlan = _childItemsPlanList[i];
                        ExecuteLootGenerationPlan(childPlan, _childItemsResultList, sourceData, _randomGenerator);
                    }

                    for (int i = 0; i < _childItemsResultList.Count; i++)
                    {
                        ItemObject childItemResult = _childItemsResultList[i];
                        itemStorage.GiveItem(childItemResult, item, true);
                    }
                    
                    // Emptying both buffers rearms the nesting guard for the next parent plan.
                    _childItemsPlanList.Clear();
                    _childItemsResultList.Clear();
                }

                if (plan.AsBlueprint)
                {
                    // The output receives the generated blueprint rather than the item, including
                    // any children stored into it.
                    ItemObject result = ItemComponentBlueprintStorage.GenerateBlueprintForItem(item, sourceData, random);
                    outputList.Add(result);
                }
                else
                {
                    outputList.Add(item);
                }
            }
        }

        public List<ItemObject> RollConfig(LootTree config, bool forceBlueprints = false)
        {
            return this.RollConfig(config, SpawnEventSourceData.Default, forceBlueprints);
        }

        /// <summary>
        /// Uses the SpawnObject's source data when the object has that component, otherwise the
        /// default data.
        /// </summary>
        public List<ItemObject> RollConfig(LootTree config, GameObject spawnObjectSource, bool forceBlueprints = false)
        {
            var spawnObjectSpawnData = spawnObjectSource.GetComponent<SpawnObject>();
            return this.RollConfig(config, spawnObjectSpawnData != null ? spawnObjectSpawnData.SpawnSourceData : SpawnEventSourceData.Default, forceBlueprints);
        }

        public ushort GenerateItemSeed()
        {
            // Unity's integer Random.Range excludes its maximum, so results run from 0 to 65534.
            return (ushort)Random.Range(0, ushort.MaxValue);
        }
    }
    
}
