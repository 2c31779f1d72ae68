/*
 * Draws mutators from a weighted roll group and applies each picked one to the item, in draw
 * order. The source's rarity float is used as the boost, which raises the bonus roll count and
 * blends each record's weight toward its boosted probability.
 */
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

public class ItemMutatorRollGroup : ItemMutatorBase
{
  public GenericRollGroup<ItemMutatorBase> RollGroup = new GenericRollGroup<ItemMutatorBase>();
  /// <summary>
  /// This instance is reused across calls, so no list is allocated per roll.
  /// </summary>
  readonly List<ItemMutatorBase> _resultBuffer = new List<ItemMutatorBase>();

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    if (RollGroup == null)
    {
      Debug.LogError("ItemMutatorRollGroup.RollGroup was null!");
      return;
    }

    RollGroup.Roll(_resultBuffer, random, sourceData.GetRarityFloat());
    for (int i = 0; i < _resultBuffer.Count; i++)
    {
      var mutator = _resultBuffer[i];
      mutator.Apply(item, sourceData, random);
    }

    // Roll appends without clearing, so the buffer is emptied here to make the next call start
    // empty.
    _resultBuffer.Clear();
  }

  public override string ToString()
  {
    return string.Format("Roll Group ({0})", RollGroup != null && RollGroup.Records != null ? RollGroup.Records.Count.ToString() : "0");
  }
}
