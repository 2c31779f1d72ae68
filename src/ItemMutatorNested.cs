/*
 * Runs every mutator of another stack, in list order, on the same item with the same source data
 * and random. Each child goes through its own Apply, so the child's masks still gate it. A missing
 * stack logs an error and changes nothing.
 */
using ParadoxNotion.Design;

public class ItemMutatorNested : ItemMutatorBase
{
  public ItemObjectMutatorStack Stack;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    if (Stack == null)
    {
      UnityEngine.Debug.LogError("ItemMutatorNested.Stack was null!");
      return;
    }

    for (int i = 0; i < Stack.Components.Count; i++)
    {
      var child = Stack.Components[i];

      child.Apply(item, sourceData, random);
    }
  }

  public override string ToString()
  {
    return "Nested: " + (Stack == null ? "No Ref" : Stack.name);
  }
}
