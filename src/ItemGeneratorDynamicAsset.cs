/*
 * Generator whose configuration is a spawn-source block holding a seed and spawn data. After the
 * base generation, it runs each non-null mutator stack in list order on the item, all sharing one
 * random generator seeded from the block. InitState draws the seed and SetSpawnEvent sets the
 * spawn data. Items from it never stack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "ItemGeneratorDynamicStack", menuName = "Items/Item Generator Dynamic")]
public class ItemGeneratorDynamicAsset : ItemGeneratorStaticAsset, IItemGenTakesSpawnSourceData
{
    public List<ItemObjectMutatorStack> MutatorStack = new List<ItemObjectMutatorStack>();

    public override void GenerateItem(ItemObject item)
    {
        var myConfig = this.GetConfigurationBlock<ItemGeneratorConfigurationBlockSpawnSource>();
        
        base.GenerateItem(item);

        HurtRandom randomToUse = new HurtRandom(myConfig.Seed);
        // Rarity comes from this generator's DataProvider, while level and position come from the
        // spawn data set through SetSpawnEvent.
        SpawnEventSourceData sourceData = new SpawnEventSourceData(myConfig.SourceData.Level, DataProvider.Rarity, myConfig.SourceData.Position);

        for (int i = 0; i < MutatorStack.Count; i++)
        {
            ItemObjectMutatorStack mutator = MutatorStack[i];

            if (mutator == null)
            {
                continue;
            }

            // The random generator is shared, so what each mutator draws depends on the mutators
            // applied before it.
            mutator.Apply(item, sourceData, randomToUse);
        }
    }

    public override void InitState()
    {
        var myConfig = this.GetConfigurationBlock<ItemGeneratorConfigurationBlockSpawnSource>();
        // Writes the new seed into the generator's own block, so items generated afterwards copy
        // it.
        myConfig.Seed = LootCalculator.Instance.GenerateItemSeed();
    }

    protected override Type GetConfigurationType()
    {
        return typeof(ItemGeneratorConfigurationBlockSpawnSource);
    }

    public void SetSpawnEvent(SpawnEventSourceData sourceData)
    {
        var myConfig = this.GetConfigurationBlock<ItemGeneratorConfigurationBlockSpawnSource>();
        myConfig.SourceData = sourceData;
    }

    public override void ResetConfigurationBlock()
    {
        var myConfig = this.GetConfigurationBlock<ItemGeneratorConfigurationBlockSpawnSource>();

        myConfig.SourceData = SpawnEventSourceData.Default;
        myConfig.Seed = 0;
    }

    public override bool IsStackable()
    {
        return false;
    }
}
