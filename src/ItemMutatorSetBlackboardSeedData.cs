/*
 * Generates a value of type T and stores it under Name in the item's blackboard seed data
 * component, through SetOrAdd, creating the component if needed. The component is then
 * invalidated.
 */
using UnityEngine;

public class ItemMutatorSetBlackboardSeedData<T> : ItemMutatorBase
{
  public string Name;
  public IMutatorGenerator<T> Generator;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var seedData = item.GetOrAddUniqueComponent<ItemComponentBlackboardSeedData>();
    var final = Generator.GenerateValue(sourceData, random);
    seedData.SetOrAdd(Name, final);
    seedData.Invalidate(item, false);
  }

  public override string ToString()
  {
    return string.Format("BB Seed Data - \"{0}\"", Name);
  }
}
