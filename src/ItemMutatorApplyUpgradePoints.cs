/*
 * Adds UpgradePointAmount to the item's current upgrade points, but only when the upgrade storage
 * exists and CanApply accepts the amount. Missing storage logs an error; a refused amount does
 * nothing.
 */
using ParadoxNotion.Design;
using UnityEngine;

public class ItemMutatorApplyUpgradePoints : ItemMutatorBase
{
  public int UpgradePointAmount = 1;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    var itemUpgradePoints = item.GetComponent<ItemComponentUpgradeStorage>(false);
    if (itemUpgradePoints == null)
    {
      Debug.LogErrorFormat("Couldn't find ItemComponentUpgradeStorage on {0}, couldn't apply upgrade points! {1}", item, item.ItemId);
      return;
    }

    if (!itemUpgradePoints.CanApply(UpgradePointAmount))
      return;

    // The amount is cast to byte, so in the default unchecked context 300 would become 44.
    itemUpgradePoints.UpgradePointsCurrent += (byte)UpgradePointAmount;
  }
}
