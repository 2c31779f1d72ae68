/*
 * Gambles on the item. One random float is compared with NormalizedFailChance; below it, the item
 * is destroyed, and otherwise the upgrade storage's point limit rises by PointsToAdd. The
 * component is then invalidated.
 */
using UnityEngine;

public class ItemMutatorAddMaxUpgradePoints : ItemMutatorBase
{
  public byte PointsToAdd = 1;
  public float NormalizedFailChance = 0.5f;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    float normalRoll = random.Float();
    // With the default chance of 0.5, a roll of 0.3 destroys the item and a roll of 0.7 raises the
    // limit.
    if (normalRoll < NormalizedFailChance)
    {
      Singleton<GlobalItemManager>.Instance.DestroyItem(item, true);
      return;
    }

    var upgrades = item.GetComponent<ItemComponentUpgradeStorage>(false);
    if (upgrades == null)
    {
      Debug.LogErrorFormat("ItemMutatorAddMaxUpgradePoints tried to upgrade {0} but couldn't find ItemComponentUpgradeStorage, this shouldn't happen!", item.GetNameKey());
      return;
    }

    upgrades.UpgradePointsLimit += PointsToAdd;
    upgrades.Invalidate(item, false);
  }

  public override string GetDescriptionText()
  {
    // The success chance is shown rounded to a whole number. For example, a fail chance of 0.25
    // reads "75%".
    return string.Format("Has a {0}% chance of adding {1} maximum upgrade points, otherwise the item is destroyed",
      ((1f - NormalizedFailChance) * 100f).ToString("N0"),
      PointsToAdd.ToString());
  }
}
