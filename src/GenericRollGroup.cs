/*
 * Draws weighted picks from the record list and appends their items to a buffer supplied by the
 * caller, without clearing it first. The number of draws is RollCount plus a bonus read from a
 * curve at the boost amount. Each record's weight is also blended by that same boost. When drawing
 * without replacement, a pooled set of taken indices makes later draws skip records that were
 * already picked. The picked weight is also taken off the running total, so the remaining records
 * keep their proportions.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[Serializable]
[SDKScript(Full = true)]
public class GenericRollGroup<TItemType>
{
  public int RollCount = 1;
  public bool WithoutReplacement = true;
  public AnimationCurve BoostedBonusRolls = AnimationCurve.Linear(0f, 0f, 1f, 0f);

  public List<RollGroupRecord<TItemType>> Records = new List<RollGroupRecord<TItemType>>();

  public void Roll(List<TItemType> buffer, HurtRandom random, float boostAmount = 0f)
  {
    if (Records.Count == 0)
      return;

    // Fast way out
    int rollCount = RollCount + Mathf.RoundToInt(BoostedBonusRolls.Evaluate(boostAmount));
    // With the default flat curve, the bonus rounds to 0, so the draw count equals RollCount.
    // Without replacement, there can't be more distinct picks than there are records, so the count
    // is capped at the record count.
    if (WithoutReplacement && rollCount > Records.Count)
      rollCount = Records.Count;

    // Fast way out again
    if (rollCount == Records.Count && WithoutReplacement)
    {
      // When every record would be picked anyway, all are added without drawing random numbers,
      // null records skipped.
      for (int i = 0; i < Records.Count; i++)
        if (Records[i] != null)
          buffer.Add(Records[i].Item);

      return;
    }

    var total = GetTotalWeightSum(boostAmount);
    // The index set is borrowed from the shared pool. It is cleared both before use and before it
    // is released, because a pooled instance may still hold old contents.
    var withRemovalPreventionSet = Singleton<ClassInstancePool>.Instance.GetNewInstance<HashSet<int>>();
    withRemovalPreventionSet.Clear();

    for (int i = 0; i < rollCount; i++)
    {
      // The scaled value is walked down the records, and each record's weight is subtracted until
      // the value falls inside one. For example, with weights 1 and 3 and a value of 2.5, the
      // first record fails (2.5 >= 1), the value drops to 1.5, and 1.5 < 3 picks the second
      // record.
      Double rand = random.Double() * total;

      for (int index = 0; index < Records.Count; index++)
      {
        if (WithoutReplacement && withRemovalPreventionSet.Contains(index))
          continue;

        var record = Records[index];
        if (record == null)
        {
          Debug.LogError("LootTree child was null!");
          continue;
        }

        float weight = record.GetBoostedWeight(boostAmount);
        if (rand < weight)
        {
          if (WithoutReplacement)
          {
            // Taking the picked weight off the total keeps later values within the weights of the
            // records that are still eligible.
            total -= weight;
            withRemovalPreventionSet.Add(index);
          }

          buffer.Add(record.Item);
          break;
        }
        // If every weight is zero, the total is 0, so 0 < 0 never holds and that draw adds
        // nothing.
        rand -= weight;
      }
    }

    withRemovalPreventionSet.Clear();
    Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(withRemovalPreventionSet);
  }

  public float GetTotalWeightSum(float boostAmount)
  {
    float result = 0f;

    for (int i = 0; i < Records.Count; i++)
    {
      var record = Records[i];
      if (record == null)
        continue;

      result += record.GetBoostedWeight(boostAmount);
    }

    return result;
  }
}
