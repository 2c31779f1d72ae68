/*
 * Attaches the result of Clone() on the configured component as a unique component, rather than
 * the configured instance itself. ToString shows the component's type name, or "No Ref" if none is
 * set.
 */
using UnityEngine;
using ParadoxNotion.Design;

public class ItemMutatorAddComponent : ItemMutatorBase
{
  public ItemComponentBase Component;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    item.AddUniqueComponent(Component.Clone());
  }

  public override string ToString()
  {
    return $"Add Comp: {(Component == null ? "No Ref" : Component.GetType().Name)}";
  }
}
