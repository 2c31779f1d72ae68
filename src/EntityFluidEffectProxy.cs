/*
 * Forwards value changes to another fluid effect on the same EntityStats and reads that effect's
 * value back. Initialise must run first: it looks up the target effect by ProxyTarget, fills the
 * multiplier and offset dictionaries, registers hitbox bindings and creates the mitigation event.
 * AddValue can reshape the amount with this proxy's own multipliers and offsets before passing it
 * on. Around the forward it can publish the amount removed by those modifiers, and afterwards it
 * publishes the final amount to OnEventPublished subscribers.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[SDKScript(Full = false)]
public class EntityFluidEffectProxy : EntityFluidEffectBase,  IEntityFluidEffect, IEventPublisher
{
	/// <summary>
	/// Key of the effect that receives forwarded values. Initialise also uses it as the dictionary
	/// key for ImpactOffset and as the hitbox map target when HitboxMapTarget is null.
	/// </summary>
	public EntityFluidEffectKey ProxyTarget;


	public EntityEventDataFloat EventDataOnChange;

	/// <summary>
	/// Passed to the target's AddValue as its applyImpactMultipliers flag, so the target can stack
	/// its own multipliers on top of this proxy's.
	/// </summary>
	public bool ApplyProxyWithMods = true;

	[ParadoxNotion.Design.AllowDerived]
	public List<EntityEventData> RaiseEventsOnChange = new List<EntityEventData>();

	public FluidEffectImpactMultiplier ImpactMultiplier;
	public float ImpactOffset;

	public EntityFluidEffectKey HitboxMapTarget;
	public EHitboxItem[] HitboxMappings;

	/// <summary>
	/// Switches ApplyImpactOffsets to zero-or-nothing mode. Its negation is passed as the target's
	/// applyImpactOffsets flag, so when this is true the target skips its own offsets.
	/// </summary>
	public bool AbsoluteImpactOffsets;

	public bool VelocityStat;

    public bool RaiseMitigatedEvent;

	/// <summary>
	/// Both dictionaries are keyed by the caller's source object, so adding again with the same key
	/// replaces the earlier entry instead of stacking.
	/// </summary>
	Dictionary<object, FluidEffectImpactMultiplier> _impactMultipliers = new Dictionary<object, FluidEffectImpactMultiplier>();
	Dictionary<object, float> _impactOffsets = new Dictionary<object, float>();

	/// <summary>
	/// Stays null if Initialise could not find ProxyTarget. In that case AddValue forwards nothing
	/// and returns 0, and GetValue returns 0.
	/// </summary>
	IEntityFluidEffect _targetEffect;

	/// <summary>
	/// Only created in Initialise, and only when RaiseMitigatedEvent is set then.
	/// </summary>
	EntityEventDataRaiseEvent _mitigateEvent;

	public bool DebugMode;

    /// <summary>
    /// Copies configuration only. The dictionaries, target reference and mitigation event start
    /// empty, so the clone needs its own Initialise call. HitboxMappings is assigned, not copied,
    /// so both objects share one array.
    /// </summary>
    public override IEntityFluidEffect Clone()
    {
        EntityFluidEffectProxy entityFluidEffectProxy = new EntityFluidEffectProxy();
        entityFluidEffectProxy.ProxyTarget = this.ProxyTarget;
        entityFluidEffectProxy.ApplyProxyWithMods = this.ApplyProxyWithMods;
        entityFluidEffectProxy.EventDataOnChange = this.EventDataOnChange.TryClone<EntityEventDataFloat>();
        entityFluidEffectProxy.RaiseEventsOnChange.Clear();
        for (int i = 0; i < this.RaiseEventsOnChange.Count; i++)
        {
            entityFluidEffectProxy.RaiseEventsOnChange.Add(this.RaiseEventsOnChange[i].TryClone<EntityEventData>());
        }
        entityFluidEffectProxy.ImpactMultiplier = this.ImpactMultiplier.TryClone<FluidEffectImpactMultiplier>();
        entityFluidEffectProxy.ImpactOffset = this.ImpactOffset;
        entityFluidEffectProxy.HitboxMapTarget = this.HitboxMapTarget;
        entityFluidEffectProxy.HitboxMappings = this.HitboxMappings;
        entityFluidEffectProxy.AbsoluteImpactOffsets = this.AbsoluteImpactOffsets;
        entityFluidEffectProxy.VelocityStat = this.VelocityStat;
        entityFluidEffectProxy.RaiseMitigatedEvent = this.RaiseMitigatedEvent;
        entityFluidEffectProxy.DebugMode = this.DebugMode;
        entityFluidEffectProxy.EffectKey = this.EffectKey;
        return entityFluidEffectProxy;
    }

    public event EventPublished OnEventPublished;

	public override void Initialise(EntityStats entityStats)
	{
		_targetEffect = entityStats.GetFluidEffect(ProxyTarget);
		if(_targetEffect == null)
		{
			// Logs the error but keeps initialising, so the proxy still works with no target.
			Debug.LogError(string.Format("Failed to find effect {0} on {1}", ProxyTarget, entityStats), entityStats);
		}

		if (ImpactMultiplier != null)
		{
			// Keyed by the multiplier object itself, so RemoveImpactMultiplier(ImpactMultiplier)
			// takes it out again.
			_impactMultipliers.Add(ImpactMultiplier, ImpactMultiplier);
		}

		if (!Mathf.Approximately(0, ImpactOffset))
		{
			// An offset that is approximately zero is skipped. Any other offset is stored under
			// ProxyTarget, so a later AddImpactOffset with that same key overwrites it.
			AddImpactOffset(ProxyTarget, ImpactOffset);
		}

		if (HitboxMappings != null)
		{
			foreach (EHitboxItem hitbox in HitboxMappings)
			{
				// Binds this proxy to each listed hitbox. The map target defaults to ProxyTarget
				// when HitboxMapTarget is null.
				entityStats.SetupHitboxBoundFluidEffect(ProxyTarget, this, hitbox, HitboxMapTarget == null ? ProxyTarget : HitboxMapTarget);
			}
		}

		if (RaiseMitigatedEvent)
		{
			_mitigateEvent = new EntityEventDataRaiseEvent();
			_mitigateEvent.EventType = EEntityEventType.Mitigated;
		}
	}

	public override void Think(float deltaTime)
	{

	}

	/// <summary>
	/// Runs in two passes. Example: value 10 with non-compounding entries 0.5 and 0.2 and a
	/// compounding entry 0.1. Pass one sums 10*0.5 + 10*0.2 = 7 from the original value, giving 17.
	/// Pass two multiplies step by step: 17 + 1.7 = 18.7.
	/// </summary>
	private void ApplyImpactMultipliers(ref float value)
	{
		float relativeValueDelta = 0;

		if (DebugMode)
		{
			Debug.Log("Count: " + _impactMultipliers.Count);
		}

		//apply addative (non-compounding) impact multipliers - removed from "value" so it's not then compounded in the next block
		Dictionary<object, FluidEffectImpactMultiplier>.Enumerator iter = _impactMultipliers.GetEnumerator();
		while (iter.MoveNext())
		{
			KeyValuePair<object, FluidEffectImpactMultiplier> impactMultiplier = iter.Current;
			FluidEffectImpactMultiplier sourceData = impactMultiplier.Value;
			// The sign test here uses the original value. In the second pass it uses the value
			// already changed by the first pass.
			if ((!sourceData.ApplyNegative && value < 0) 
			    || (!sourceData.ApplyPositive && value > 0))
			{
				if (DebugMode)
				{
					Debug.Log("Skipping " + sourceData.Value);
				}

				continue;
			}


			if (!sourceData.Compounding)
			{
				if (DebugMode)
				{
					Debug.Log("Proxy Non Compinding " + value + " + " + value * sourceData.Value);
				}
				relativeValueDelta += value * sourceData.Value;
			}
		}
		value += relativeValueDelta;

		//apply compounding
		iter = _impactMultipliers.GetEnumerator();
		while (iter.MoveNext())
		{
			FluidEffectImpactMultiplier sourceData = iter.Current.Value;
			// The sign is read again on each step, because a multiplier below -1 flips the sign
			// and changes which later entries apply.
			if ((!sourceData.ApplyNegative && value < 0)
			    || (!sourceData.ApplyPositive && value > 0))
			{
				if (DebugMode)
				{
					Debug.Log("Skipping " + sourceData.Value);
				}

				continue;
			}

			if (sourceData.Compounding)
			{
				if (DebugMode)
				{
					Debug.Log("Proxy Compinding " + value + " + " + value * sourceData.Value);
				}
				value += value * sourceData.Value;
			}
		}
	}

	public override float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false)
	{
		// Kept so the mitigated amount can be measured as the difference between the original and
		// the modified value.
		float valueBeforeModifiers = relativeValue;
		if (applyImpactMultipliers)
		{
			ApplyImpactMultipliers(ref relativeValue);
		}

		if (applyImpactOffsets)
		{
			ApplyImpactOffsets(ref relativeValue);
		}

		if (RaiseMitigatedEvent)
		{
			float oldValue = sourceData.Value;
			// The event temporarily carries the amount removed by the modifiers. Example: 10 in
			// and 7 after modifiers gives 3. The caller's value is put back right after
			// publishing.
			sourceData.Value = valueBeforeModifiers - relativeValue;
			if (DebugMode)
			{
				Debug.Log("Raising mitigated event " + sourceData.Value);
			}
			PublishEvent(_mitigateEvent, sourceData);
			sourceData.Value = oldValue;
		}

		float returnValue = 0;
		if (_targetEffect != null)
		{
			// The return value is whatever the target reports, or 0 when there is no target.
			returnValue = _targetEffect.AddValue(relativeValue, sourceData, ApplyProxyWithMods, !AbsoluteImpactOffsets);
		}

		if (EventDataOnChange != null)
		{
			// The change events carry the modified amount, not the original one. After this,
			// sourceData.Value is left holding that modified amount.
			sourceData.Value = relativeValue;
			PublishEvent(EventDataOnChange, sourceData);
		}

		foreach (EntityEventData eventData in RaiseEventsOnChange)
		{
			sourceData.Value = relativeValue;
			PublishEvent(eventData, sourceData);
		}


		return returnValue;
	}

	/// <summary>
	/// In relative mode an offset only acts against the value's sign and stops at zero. Example: 10
	/// with -3 gives 7, and 10 with -15 gives 0. A same-sign offset changes nothing. Offsets are
	/// applied one after another in dictionary order.
	/// </summary>
	protected void ApplyImpactOffsets(ref float value)
	{
		Dictionary<object, float>.Enumerator iter = _impactOffsets.GetEnumerator();
		while (iter.MoveNext())
		{
			float offset = iter.Current.Value;

			if (!AbsoluteImpactOffsets)
			{
					if (value > 0 && offset < 0)
					{
						value = Math.Max(value + offset, 0);
					}
					else if (value < 0 && offset > 0)
					{
						value = Math.Min(value + offset, 0);
					}
			}
			else if( (value + offset) >= 0)
			{
				value = 0;
			}
		}
	}


	/// <summary>
	/// Stamps sourceData with this effect's key before raising the event. Nothing is stamped when
	/// there are no subscribers.
	/// </summary>
	private void PublishEvent(EntityEventData entityEventData, EntityEffectSourceData sourceData)
	{
		if (OnEventPublished != null)
		{
			if (sourceData != null)
			{
				sourceData.LastEffectSource = EffectKey;
			}
			OnEventPublished(entityEventData, sourceData);
		}
	}


	private void Invalidate()
	{
	}

	public override bool GetResetOnRespawn()
	{
		return false;
	}

	public override EntityFluidEffectKey ResolveTargetType()
	{
		return ProxyTarget;
	}

	public void SuspendTriggers()
	{

	}

	public void ResumeTriggers()
	{

	}



	public bool IsVelocityStat()
	{
		return VelocityStat;
	}

	public override void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding, bool applyNegative = true, bool applyPosite = true, float min = float.MinValue, float max = float.MaxValue)
	{
		Invalidate();

		// Assigns by key, so one source can hold only one multiplier. Repeating the call with the
		// same key replaces the entry.
		_impactMultipliers[sourceKey] = new FluidEffectImpactMultiplier
		                                {
		                                	ApplyNegative = applyNegative,
		                                	ApplyPositive = applyPosite,
		                                	Compounding = compounding,
		                                	Value = multiplier,
		                                };
	}

	public override bool RemoveImpactMultiplier(object sourceKey)
	{
		Invalidate();

		return _impactMultipliers.Remove(sourceKey);
	}

	public override void AddImpactOffset(object sourceKey, float offsetPerSecond)
	{
		Invalidate();

		_impactOffsets[sourceKey] = offsetPerSecond;
	}

	public override bool RemoveImpactOffset(object sourceKey)
	{
		Invalidate();

		return _impactOffsets.Remove(sourceKey);
	}

	public override void AddContinuousEffect(object sourceKey, float amountPerSecond)
	{
		throw new NotImplementedException();
	}

	public override bool RemoveContinuousEffect(object sourceKey)
	{
		throw new NotImplementedException();
	}

	public override void AddEqualibrium(object sourceKey, float targetValue, float halfRate)
	{
		throw new NotImplementedException();
	}

	public override bool RemoveEqualibrium(object sourceKey)
	{
		throw new NotImplementedException();
	}

	public override float GetValue(bool recalc = true)
	{
		if(_targetEffect == null)
		{
			return 0;
		}
		return _targetEffect.GetValue(recalc);
	}
	
	public override void PushValue()
	{
		throw new NotImplementedException();
	}

	public override void PopValue()
	{
		throw new NotImplementedException();
	}

	public override void SetValue(float absoluteValue, EntityEffectSourceData sourceData)
	{
		throw new NotImplementedException();
	}

	public override void SetVelocity(float absoluteValue)
	{
		throw new NotImplementedException();
	}

	public override float GetVelocity(bool recalc = true)
	{
		throw new NotImplementedException();
	}

	public override float GetTimeToRange(float maxValue, float minValue)
	{
		return 999;
	}

	public override bool NeedsOwnerUpdate()
	{
		return false;
	}

	public override void Reset(bool resetValue)
	{

	}

	public override float GetPercentFull()
	{
		throw new NotImplementedException();
	}

	public override void WriteToOwnerStream(BitStream stream)
	{
		
	}
	public override void ReadFromOwnerStream(BitStream stream)
	{

	}

	public override float GetDefaultVelocity()
	{
		throw new NotImplementedException();
	}

	public override float GetMinValue()
	{
		throw new NotImplementedException();
	}

	public override float GetRollingVelocityAverage()
	{
		return 0;
	}

	public override float GetMaxValue()
	{
		return 9999;
	}

	public bool ResetOnRespawn
	{
		get
		{
			return true;
		}
	}
}
