/*
 * Sets the item's name override key to DefaultName, creating the override component if needed, and
 * then invalidates that component.
 */
using UnityEngine;

public class ItemMutatorAddNameOverrideComponent : ItemMutatorBase
{
  public string DefaultName = "Unknown";

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var nameOverride = item.GetOrAddUniqueComponent<ItemComponentNameOverride>();
    nameOverride.NameKey = DefaultName;
    nameOverride.Invalidate(item, false);
  }

  public override string ToString()
  {
    return "Add Name Override";
  }
}
