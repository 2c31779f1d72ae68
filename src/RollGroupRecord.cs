/*
 * A weighted entry for a roll group: an item plus a weight that moves linearly from the base
 * probability to the boosted probability as the boost goes from 0 to 1.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;

public abstract class RollGroupRecordBase
{
}

[Serializable]
[SDKScript(Full = true)]
public class RollGroupRecord<T> : RollGroupRecordBase
{
  [AllowDerived]
  public T Item;

  public float FailPerSuccess;

  public float BaseGroupProbability = 1.0f;

  public float BoostedGroupProbability = 1.0f;

  public float GetBoostedWeight(float boostAmount)
  {
    // Mathf.Lerp clamps the boost to the range 0 to 1, so a boost above 1 gives the boosted value.
    // For example, base 1, boosted 3 and boost 0.5 give 2.
    return Mathf.Lerp(BaseGroupProbability, BoostedGroupProbability, boostAmount);
  }

  public override string ToString()
  {
    // The label is "R:" followed by the item's own text, or "R:No Record" when the item is null.
    return Item != null ? "R:" + Item : "R:No Record";
  }
}
