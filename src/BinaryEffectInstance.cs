/*
 * Runtime record of one binary effect on one EntityStats target, tracking a stack count, an expiry
 * time, a flag marking that the owner needs an update, and a repeat-trigger timer.
 */
using System;
using UnityEngine;

public class BinaryEffectInstance
{
  public readonly EntityBinaryEffect EffectDefinition;

  public readonly EntityStats Target;

  public int AppliedCount;

  public float ExpireTime = -1f;

  public bool NeedsOwnerUpdate = true;

  private float _tickAccumulator;

  public BinaryEffectInstance(EntityStats target, EntityBinaryEffect definition, float expireTime)
  {
    this.Target = target;
    this.EffectDefinition = definition;
    this.ExpireTime = expireTime;
  }

  public bool Remove()
  {
    this.AppliedCount--;
    if (this.AppliedCount <= 0)
    {
      this.EffectDefinition.Remove(this, this.Target);
      return true;
    }
    return false;
  }

  public void Stack(EntityBinaryEffect effect, float expireTime, float maxDuration)
  {
    // Two positive expire times merge: the later one wins, capped at maxDuration, so 10 and 15
    // with a cap of 12 give 12. If either is non-positive, the count grows instead, and either way
    // the owner needs an update.
    if (this.ExpireTime > 0f && expireTime > 0f)
    {
      this.ExpireTime = Math.Max(this.ExpireTime, expireTime);
      this.ExpireTime = Mathf.Min(this.ExpireTime, maxDuration);
    }
    else
    {
      this.AppliedCount++;
    }
    this.NeedsOwnerUpdate = true;
  }

  public void Refresh(float newExpireTime)
  {
    this.ExpireTime = newExpireTime;
    this.NeedsOwnerUpdate = true;
  }

  public void Apply()
  {
    this.EffectDefinition.ApplyEffect(this, this.Target);
    // Starting below zero delays the first repeat: with a start delay of 2 and a retrigger time of
    // 1, the first RepeatTrigger fires once more than 3 seconds have accumulated.
    this._tickAccumulator = -this.EffectDefinition.RetriggerStartDelay;
    this.AppliedCount = 1;
  }

  public override string ToString()
  {
    return string.Format("{0} : {1}", this.EffectDefinition.LocalizedName, this.ExpireTime);
  }

  public void Think(float deltaTime)
  {
    if (this.EffectDefinition.RepeatEvent == null)
    {
      return;
    }
    this._tickAccumulator += deltaTime;
    while (this._tickAccumulator > this.EffectDefinition.RetriggerTime)
    {
      this.EffectDefinition.RepeatTrigger(this, this.Target);
      this._tickAccumulator -= this.EffectDefinition.RetriggerTime;
    }
  }
}
