/*
 * Tracks one fluid stat. Normally the stat is a clamped value that each server tick moves by its
 * velocity, the sum of keyed continuous effects, and by pulls toward equilibrium targets; when
 * VelocityStat is set, the value is the velocity itself. Sources add and remove keyed continuous
 * effects, impact multipliers and offsets, and each change invalidates the cached velocity, which
 * CalcVelocity rebuilds lazily. Value changes pass through SetValue, which fires instant event
 * triggers, while Think also evaluates trigger groups, where one trigger per group is active, and
 * derivative triggers, publishing events through OnEventPublished. A rolling average of the
 * observed rate feeds time-to-range triggers, and value and velocity reach the owner through the
 * owner stream when flagged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Oxide.Core;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using Network = uLink.Network;
using BitStream = uLink.BitStream;

[SDKScript(Full = false)]
public class StandardEntityFluidEffect : EntityFluidEffectBase, IEntityFluidEffect, IEventPublisher
{
    /// <summary>
    /// Raised once per individual event; PublishEvent raises nothing when no handler is attached
    /// and flattens nested event groups first.
    /// </summary>
    public event EventPublished OnEventPublished;

    [AllowDerived]
    public List<FluidDerivativeTriggerDefinition> FluidDerivativeTriggers = new List<FluidDerivativeTriggerDefinition>();

    [AllowDerived]
    public List<FluidEventTriggerDefinition> FluidEventTriggerDefinitions = new List<FluidEventTriggerDefinition>();

    [AllowDerived]
    public List<EventTriggerGroup> TriggerGroups = new List<EventTriggerGroup>();

    [ShowIf("VelocityStat", false)]
    public float DefaultValue;

    public float DefaultVelocity;

    /// <summary>
    /// Fallback source handed to handlers when an event is published without one; the same object
    /// is reused, so its LastEffectSource is overwritten each time.
    /// </summary>
    private EntityEffectSourceData _localEventSourceData = new EntityEffectSourceData();

    [ShowIf("VelocityStat", false)]
    public float MinValue;

    [ShowIf("VelocityStat", false)]
    public float MaxValue;

    public float MinVelocity;

    public float MaxVelocity;

    public bool ResetOnSpawn;

    public bool VelocityStat;

    /// <summary>
    /// Sum of AddValue changes made on a non-server peer by sources other than StatRelated since
    /// the last Think; Think subtracts it so these jumps do not count as velocity.
    /// </summary>
    private float _directValueChange;

    private bool _dirtyVelocity;

    /// <summary>
    /// Keyed by source; the stat stores DefaultVelocity under its own key, so the base rate is
    /// summed with every other rate.
    /// </summary>
    private Dictionary<object, float> _continuousEffects = new Dictionary<object, float>();

    /// <summary>
    /// The pair's Key is the target value and its Value is the rate per second at which the stat is
    /// pulled toward that target.
    /// </summary>
    private Dictionary<object, KeyValuePair<float, float>> _equalibriumEffects = new Dictionary<object, KeyValuePair<float, float>>();

    private Dictionary<object, FluidEffectImpactMultiplier> _impactMultipliers = new Dictionary<object, FluidEffectImpactMultiplier>();

    private Dictionary<object, float> _impactOffsets = new Dictionary<object, float>();

    private float _lastInstantVelocity;

    /// <summary>
    /// Together with the three fields below, records within one Think interval the source of the
    /// largest positive and the most negative AddValue change; Think clears all four afterwards.
    /// </summary>
    private EntityEffectSourceData _lastNegativeValueSourceData;

    private float _lastNegativeValueSourceDataImpact;

    private EntityEffectSourceData _lastPositiveValueSourceData;

    private float _lastPositiveValueSourceDataImpact;

    /// <summary>
    /// Set whenever the value or the velocity inputs change; only WriteToOwnerStream clears it.
    /// </summary>
    private bool _needsOwnerUpdate;

    private float _oldValue;

    private Stack<float> _valueStack = new Stack<float>();

    private float _velocityCache;

    /// <summary>
    /// Smoothed observed rate of change per second, updated in Think and read by velocity triggers,
    /// time triggers and GetTimeToRange.
    /// </summary>
    protected float RollingVelocityAverage;

    public float Value;

    protected bool _triggersSuspended;

    public StandardEntityFluidEffect() : this(0, 0)
    {
    }

    /// <summary>
    /// The bounds start at the float extremes, so value and velocity are in effect unclamped until
    /// configured.
    /// </summary>
    public StandardEntityFluidEffect(float defaultValue, float defaultVelocity)
    {
        DefaultVelocity = defaultVelocity;
        DefaultValue = defaultValue;
        MaxValue = float.MaxValue;
        MinValue = float.MinValue;
        MaxVelocity = float.MaxValue;
        MinVelocity = float.MinValue;
        ResetOnSpawn = true;
    }

    public override IEntityFluidEffect Clone()
    {
        // Only configuration is copied; the value, effect dictionaries and value stack start
        // fresh, and each trigger is cloned instead of shared.
        var instance = new StandardEntityFluidEffect();
        instance.DefaultValue = DefaultValue;
        instance.DefaultVelocity = DefaultVelocity;
        instance.MinValue = MinValue;
        instance.MaxValue = MaxValue;
        instance.MinVelocity = MinVelocity;
        instance.MaxVelocity = MaxVelocity;
        instance.ResetOnSpawn = ResetOnSpawn;
        instance.VelocityStat = VelocityStat;

        instance.FluidDerivativeTriggers.Clear();
        for (int i = 0; i < FluidDerivativeTriggers.Count; ++i)
            instance.FluidDerivativeTriggers.Add(FluidDerivativeTriggers[i].TryClone<FluidDerivativeTriggerDefinition>());

        instance.FluidEventTriggerDefinitions.Clear();
        for (int i = 0; i < FluidEventTriggerDefinitions.Count; ++i)
            instance.FluidEventTriggerDefinitions.Add(FluidEventTriggerDefinitions[i].TryClone<FluidEventTriggerDefinition>());

        instance.TriggerGroups.Clear();
        for (int i = 0; i < TriggerGroups.Count; ++i)
            instance.TriggerGroups.Add(TriggerGroups[i].TryClone<EventTriggerGroup>());

        instance.EffectKey = EffectKey;

        return instance;
    }

    public void SetDefaultVelocity(float velocity)
    {
        DefaultVelocity = velocity;
        // Replaces the entry under this instance's key, so the new base rate takes the old one's
        // place in the velocity sum.
        _continuousEffects[this] = DefaultVelocity;
        _dirtyVelocity = true;
        CalcVelocity();
    }

    public override void Initialise(EntityStats entityStats)
    {
        Interface.CallHook("IOnEntityEffectInitialize", this, entityStats);
        // Iterates backwards so RemoveAt does not skip the element that shifts into the removed
        // slot; derivative triggers without an effect key are dropped with an error.
        for (int i = FluidDerivativeTriggers.Count - 1; i >= 0; --i)
        {
            if (FluidDerivativeTriggers[i].EffectKey == null)
            {
                Debug.LogError("EntityStatBuilder Error: Fluid Deriviative Effect Key was null!");
                FluidDerivativeTriggers.RemoveAt(i);
            }
            else
                FluidDerivativeTriggers[i].InitialiseBase();
        }
        for (int i = 0; i < FluidEventTriggerDefinitions.Count; ++i)
        {
            FluidEventTriggerDefinitions[i].Initialize();
        }
        for (int i = 0; i < TriggerGroups.Count; ++i)
        {
            TriggerGroups[i].Initialize();
        }
        Reset(true);
    }

    public override void Reset(bool resetValue)
    {
        if (resetValue)
        {
            // Drops every source's continuous effect but puts the base rate back; impact offsets
            // and equilibrium effects are left as they are.
            _continuousEffects.Clear();
            _continuousEffects[this] = DefaultVelocity;
            // SetValue can fire instant triggers against the default value; the loops below then
            // mark every trigger inactive regardless.
            SetValue(DefaultValue);
            _impactMultipliers.Clear();
            _dirtyVelocity = true;
            _needsOwnerUpdate = true;
            CalcVelocity();
            RollingVelocityAverage = 0;
            // Matching the old value to the default keeps the next Think from reading the reset as
            // a rate spike or a delta.
            _oldValue = DefaultValue;
        }

        for (int i = 0; i < FluidEventTriggerDefinitions.Count; ++i)
        {
            var triggerDefinition = FluidEventTriggerDefinitions[i];
            triggerDefinition.IsActive = false;
        }
        for (int i = 0; i < TriggerGroups.Count; ++i)
        {
            var triggerGroup = TriggerGroups[i];
            triggerGroup.CurrentlyActive = null;
            for (int j = 0; j < triggerGroup.Triggers.Count; ++j)
            {
                var td = triggerGroup.Triggers[j];
                td.IsActive = false;
            }
        }
        for (int i = 0; i < FluidDerivativeTriggers.Count; ++i)
        {
            var triggerDefinition = FluidDerivativeTriggers[i];
            triggerDefinition.IsActive = false;
        }
        Invalidate();
    }

    /// <summary>
    /// Fraction of the configured range; for example, range 0 to 200 with Value 50 gives 0.25. With
    /// the default float extremes the range overflows to infinity and the result is 0.
    /// </summary>
    public override float GetPercentFull()
    {
        if (VelocityStat)
            return (GetVelocity() - MinVelocity) / (MaxVelocity - MinVelocity);
        return (Value - MinValue) / (MaxValue - MinValue);
    }

    public override void Think(float deltaTime)
    {
        // Captured before CalcVelocity or the velocity branch clears it, so a velocity stat still
        // runs its derivative triggers on the tick its velocity changed.
        bool velocityDirty = _dirtyVelocity;
        // Only the server integrates the value; other peers just measure how it changes between
        // ticks.
        if (Network.isServer)
        {
            CalcVelocity();

            if (!VelocityStat)
            {
                // Each equilibrium moves the value toward its target by at most rate times
                // deltaTime and never past it, and later entries start from earlier moves.
                // Example: Value 10, target 20, rate 4 and deltaTime 0.5 give a step of 2; a
                // target of 11 gives a step of just 1.
                float equalibriumAmount = 0;
                float equalibriumValue = Value;
                foreach (var eq in _equalibriumEffects)
                {
                    float difference = eq.Value.Key - equalibriumValue;
                    float equalibriumChange = Mathf.Abs(difference) < Mathf.Abs(eq.Value.Value * deltaTime) ? difference : Mathf.Sign(difference) * eq.Value.Value * deltaTime;

                    equalibriumAmount += equalibriumChange;
                    equalibriumValue += equalibriumChange;
                }
                SetValue(Value + _velocityCache * deltaTime + equalibriumAmount, EntityEffectSourceData.StatRelated);
            }
            else
            {
                // For a velocity stat the value is the computed velocity, not an integrated
                // amount.
                Value = _velocityCache;
                _dirtyVelocity = false;
            }

            if (!VelocityStat || velocityDirty)
            {
                ApplyFluidDerivatives(Value);
            }
        }

        // Observed rate with direct client changes removed; for example, old 10, new 13, direct
        // change 2 and deltaTime 0.5 give (13 - 10 - 2) / 0.5 = 2.
        float instantVelocity = (Value - _oldValue - _directValueChange) / deltaTime;
        // A sample that differs by 5 or more from the previous one is kept out of the average,
        // though it still becomes the next comparison point.
        if (Mathf.Abs(_lastInstantVelocity - instantVelocity) < 5)
            RollingVelocityAverage = Mathf.Lerp(RollingVelocityAverage, instantVelocity, 0.4f);
        _lastInstantVelocity = instantVelocity;
        _directValueChange = 0;

        // When the value rose, the recorded positive source is used as is; otherwise the recorded
        // negative source is used, or StatRelated if none was recorded.
        var sourceData = (Value > _oldValue) ? _lastPositiveValueSourceData : _lastNegativeValueSourceData ?? EntityEffectSourceData.StatRelated;
        TriggerEventGroups(Value, sourceData);
        _oldValue = Value;

        // Cleared so the next interval records its sources from scratch.
        _lastPositiveValueSourceData = null;
        _lastNegativeValueSourceData = null;
        _lastPositiveValueSourceDataImpact = 0f;
        _lastNegativeValueSourceDataImpact = 0f;
    }

    public override void AddContinuousEffect(object sourceKey, float amountPerSecond)
    {
        Invalidate();
        // The same key replaces its earlier rate; the velocity is rebuilt on the next GetVelocity
        // or Think.
        _continuousEffects[sourceKey] = amountPerSecond;
    }

    public override bool RemoveContinuousEffect(object sourceKey)
    {
        Invalidate();
        return _continuousEffects.Remove(sourceKey);
    }

    public override void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding, bool applyNegative = true, bool applyPosite = true, float minValue = float.MinValue, float maxValue = float.MaxValue)
    {
        Invalidate();
        _impactMultipliers[sourceKey] = new FluidEffectImpactMultiplier() { ApplyNegative = applyNegative, ApplyPositive = applyPosite, Compounding = compounding, Value = multiplier, MinValue = minValue, MaxValue = maxValue };
        // Velocity stats recompute at once, so the new multiplier and any triggers it sets off
        // take effect without waiting for Think.
        if (IsVelocityStat())
            CalcVelocity();
    }

    public override bool RemoveImpactMultiplier(object sourceKey)
    {
        Invalidate();
        bool found = _impactMultipliers.Remove(sourceKey);
        if (IsVelocityStat())
            CalcVelocity();
        return found;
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

    public override bool RemoveEqualibrium(object sourceKey)
    {
        Invalidate();
        return _equalibriumEffects.Remove(sourceKey);
    }

    public override float GetValue(bool recalc = true)
    {
        if (VelocityStat)
        {
            // With recalc false, a velocity stat returns the cached velocity even when it is
            // marked dirty.
            if (recalc)
                return GetVelocity();
            else
                return _velocityCache;
        }
        return Value;
    }

    public override void PushValue()
    {
        _valueStack.Push(Value);
    }

    public override void PopValue()
    {
        if (_valueStack.Count > 0)
            SetValue(_valueStack.Pop());
    }

    public override void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null)
    {
        // Velocity stats ignore direct value sets, because their value comes from the velocity.
        if (IsVelocityStat())
            return;

        // Triggers only ever see the clamped value, and changes of 0.00001 or less do not request
        // an owner update.
        float newValue = Mathf.Clamp(absoluteValue, MinValue, MaxValue);
        if (Math.Abs(Value - newValue) > 0.00001f)
            _needsOwnerUpdate = true;

        // Triggers run while the old Value is still in place, before the assignment below.
        TriggerEventsInstant(newValue, Value, sourceData);
        Value = newValue;
    }

    public override void SetVelocity(float absoluteValue)
    {
        _velocityCache = absoluteValue;
        _dirtyVelocity = false;
    }

    public override void AddEqualibrium(object sourceKey, float targetValue, float halfRate)
    {
        // A repeat call with the same key replaces the target and rate; unlike the other setters
        // this does not invalidate.
        _equalibriumEffects[sourceKey] = new KeyValuePair<float, float>(targetValue, halfRate);
    }

    public override float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false)
    {
        // Order matters: multipliers first, then offsets, then a hook whose float result, if any,
        // replaces the amount.
        if (applyImpactMultipliers)
            ApplyImpactMultipliers(ref relativeValue);

        if (applyImpactOffsets)
            ApplyImpactOffsets(ref relativeValue);

        {
            object result = Interface.CallHook("IOnEntityEffect", this, sourceData, relativeValue);
            if (result is float)
            {
                relativeValue = (float)result;
            }
        }
        float oldValue = Value;
        SetValue(Value + relativeValue, sourceData);
        // A zero change records nothing, since the negative record starts at 0 and zero is not
        // below it.
        if (relativeValue > 0)
        {
            if (relativeValue > _lastPositiveValueSourceDataImpact)
            {
                _lastPositiveValueSourceData = sourceData;
                _lastPositiveValueSourceDataImpact = relativeValue;
            }
        }
        else if (relativeValue < _lastNegativeValueSourceDataImpact)
        {
            _lastNegativeValueSourceData = sourceData;
            _lastNegativeValueSourceDataImpact = relativeValue;
        }

        // Local event data
        if (sourceData != EntityEffectSourceData.StatRelated && !Network.isServer)
        {
            _directValueChange += Value - oldValue;
        }

        // Change as a share of the range, based on the requested amount rather than the clamped
        // one; for example, +10 over a range of 0 to 100 returns 0.1.
        return relativeValue / (MaxValue - MinValue);
    }

    public override float GetVelocity(bool recalc = true)
    {
        if (_dirtyVelocity && recalc)
            CalcVelocity();
        return _velocityCache;
    }

    public override void WriteToOwnerStream(BitStream stream)
    {
        // Writes the value and then the velocity, the same order ReadFromOwnerStream reads them
        // in.
        stream.WriteSingle(GetValue());
        stream.WriteSingle(GetVelocity());
        _needsOwnerUpdate = false;
    }

    public override void ReadFromOwnerStream(BitStream stream)
    {
        Value = stream.ReadSingle();
        _velocityCache = stream.ReadSingle();
        _dirtyVelocity = false;

        // The server keeps the value the owner sent but resets the velocity to the default and
        // marks it dirty, so it is rebuilt from the server's own effects.
        if (Network.isServer)
        {
            _velocityCache = GetDefaultVelocity();
            _dirtyVelocity = true;
        }
    }

    public override bool NeedsOwnerUpdate()
    {
        return _needsOwnerUpdate;
    }

    public override float GetDefaultVelocity()
    {
        return DefaultVelocity;
    }

    public override float GetMaxValue()
    {
        return VelocityStat ? MaxVelocity : MaxValue;
    }

    public override float GetTimeToRange(float maxValue, float minValue)
    {
        // A rising average aims at minValue and a falling one at maxValue. Example: Value 10,
        // range 20 to 30 and average 2 per second give (20 - 10) / 2 = 5 seconds. A zero average,
        // or a remainder whose sign differs from the average's, gives float.MaxValue.
        float projected = RollingVelocityAverage > 0 ? minValue : maxValue;
        float remainder = minValue < Value && maxValue > Value ? 0 : projected - Value;
        return Mathf.Approximately(RollingVelocityAverage, 0) ? float.MaxValue : (Mathf.Approximately(Mathf.Sign(RollingVelocityAverage), Mathf.Sign(remainder)) ? remainder / RollingVelocityAverage : float.MaxValue);
    }

    public override float GetMinValue()
    {
        return VelocityStat ? MinVelocity : MinValue;
    }

    public override float GetRollingVelocityAverage()
    {
        return RollingVelocityAverage;
    }

    public override bool GetResetOnRespawn()
    {
        return ResetOnSpawn;
    }

    public override EntityFluidEffectKey ResolveTargetType()
    {
        return EffectKey;
    }

    protected void TriggerEventGroups(float newValue, EntityEffectSourceData sourceData = null)
    {
        // A group runs only on one kind of peer: client groups when this peer is a client, the
        // others otherwise. Within a group, triggers are checked in list order and the first
        // satisfied one wins.
        float time = Time.time;
        // Always end the last event first so we don't get double-fired
        for (int groupIndex = 0; groupIndex < TriggerGroups.Count; ++groupIndex)
        {
            var eventGroup = TriggerGroups[groupIndex];
            if (eventGroup.RunClientSide != Network.isClient)
                continue;
            for (int i = 0; i < eventGroup.Triggers.Count; ++i)
            {
                var eventTrigger = eventGroup.Triggers[i];
                bool triggerSatisfied = IsTriggerSatisfied(eventTrigger, newValue, sourceData);

                // An unsatisfied trigger ends only if it was the group's active one, and scanning
                // goes on to later triggers.
                if (!triggerSatisfied)
                {
                    if (eventGroup.CurrentlyActive == eventTrigger)
                    {
                        EndTrigger(eventTrigger, sourceData);
                        eventGroup.CurrentlyActive = null;
                    }
                }
                else
                {
                    if (eventGroup.CurrentlyActive == eventTrigger)
                    {
                        // Retrigger once the retrigger time has passed
                        if (time - eventTrigger.LastRetrigger > eventTrigger.RetriggerTime)
                        {
                            ReTrigger(eventTrigger, sourceData);
                            eventTrigger.LastRetrigger = time;
                        }
                    }
                    else
                    {
                        // New trigger passed, so end the old one first
                        if (eventGroup.CurrentlyActive != null)
                            EndTrigger(eventGroup.CurrentlyActive, sourceData);

                        StartTrigger(eventTrigger, sourceData);
                        eventGroup.CurrentlyActive = eventTrigger;
                    }
                    // Stops at the first satisfied trigger, so later ones in the group are not
                    // checked this tick.
                    break;
                }
            }
        }
    }

    private void StartTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.StartEvent != null)
        {
            PublishEvent(trigger.StartEvent, sourceData);
        }
        trigger.IsActive = true;
    }

    private void ReTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.RepeatEvent != null)
            PublishEvent(trigger.RepeatEvent, sourceData);
    }

    private void EndTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.EndEvent != null)
            PublishEvent(trigger.EndEvent, sourceData);
        trigger.IsActive = false;
    }

    public bool IsTriggerSatisfied(FluidEventTriggerDefinition trigger, float newValue, EntityEffectSourceData sourceData)
    {
        // Checked in priority order: velocity triggers test the current Value and the rolling
        // average, then time-to-range, then the delta from the old value, else the plain new
        // value.
        if (trigger.VelocityTrigger)
        {
            return trigger.SatisifedBy(Value) && trigger.SatisifedByVelocity(RollingVelocityAverage);
        }
        else if (trigger.TimeTrigger)
        {
            float time = GetTimeToRange(trigger.MaxValue, trigger.MinValue);
            return trigger.SatisifedByTime(time);
        }
        else if (trigger.DeltaTrigger)
            return trigger.SatisifedByDelta(newValue, _oldValue);
        else
            return trigger.SatisifedBy(newValue);
    }

    /// <summary>
    /// Runs on every SetValue and, for velocity stats, on each velocity recompute; while suspended
    /// it skips everything, repeat events included. It writes the change into sourceData.Value, so
    /// a shared source object carries the latest delta.
    /// </summary>
    protected void TriggerEventsInstant(float newValue, float oldValue, EntityEffectSourceData sourceData = null)
    {
        if (_triggersSuspended)
        {
            return;
        }
        if (sourceData != null)
        {
            sourceData.Value = newValue - oldValue;
        }
        float time = Time.time;
        for (int i = 0; i < FluidEventTriggerDefinitions.Count; ++i)
        {
            var trigger = FluidEventTriggerDefinitions[i];
            // An active trigger publishes its repeat event, without the source, once its retrigger
            // time has passed.
            if (trigger.RepeatEvent != null && trigger.IsActive && time - trigger.LastRetrigger > trigger.RetriggerTime)
            {
                PublishEvent(trigger.RepeatEvent);
                trigger.LastRetrigger = time;
            }
            // An ordinary trigger starts the first time it is satisfied; a TriggerOnChange trigger
            // fires on any noticeable change and never stays active.
            if ((trigger.SatisifedBy(newValue) && !trigger.IsActive && !trigger.TriggerOnChange)
                || (trigger.TriggerOnChange && !Mathf.Approximately(newValue, oldValue)))
            {
                if (trigger.StartEvent != null)
                {
                    // Stat-change events inside the start group receive this stat's key and the
                    // old and new values before publishing; the event objects are changed in
                    // place.
                    for (int j = 0; j < trigger.StartEvent.Events.Count; ++j)
                    {
                        if (trigger.StartEvent.Events[j] is EntityEventDataPlayerStatChange)
                        {
                            var statEvent = trigger.StartEvent.Events[j] as EntityEventDataPlayerStatChange;
                            statEvent.EffectKey = EffectKey;
                            statEvent.OldValue = oldValue;
                            statEvent.NewValue = newValue;
                        }
                    }
                    PublishEvent(trigger.StartEvent, sourceData);
                }

                trigger.IsActive = !trigger.TriggerOnChange;
            }
            // Ends a trigger once it is no longer satisfied; one started earlier in this same call
            // is still satisfied and so is not ended.
            if (trigger.IsActive && !trigger.SatisifedBy(newValue) && !trigger.TriggerOnChange)
            {
                if (trigger.EndEvent != null)
                    PublishEvent(trigger.EndEvent, sourceData);
                trigger.IsActive = false;
            }
        }
    }

    protected void ApplyFluidDerivatives(float newValue)
    {
        // A satisfied trigger publishes its updated event on every call, not only on entry; once
        // it stops being satisfied, it publishes one last event with the true flag and is
        // deactivated.
        for (int i = 0; i < FluidDerivativeTriggers.Count; ++i)
        {
            var trigger = FluidDerivativeTriggers[i];

            if (trigger.SatisifedBy(newValue))
            {
                PublishEvent(trigger.GetUpdatedEvent(newValue, false));
                trigger.IsActive = true;
            }
            if (trigger.IsActive && !trigger.SatisifedBy(newValue))
            {
                PublishEvent(trigger.GetUpdatedEvent(newValue, true));
                trigger.IsActive = false;
            }
        }
    }

    protected void PublishEvent(EntityEventGroup group, EntityEffectSourceData sourceData = null)
    {
        if (OnEventPublished != null)
        {
            for (int i = 0; i < group.Events.Count; ++i)
            {
                var eventData = group.Events[i];
                // A null source is replaced by the shared fallback, and LastEffectSource is set to
                // this stat's key before handlers see it.
                sourceData = sourceData ?? _localEventSourceData;
                sourceData.LastEffectSource = EffectKey;
                if (eventData is EntityEventDataEventGroup)
                {
                    var ge = eventData as EntityEventDataEventGroup;

                    var events = ge.EventGroup;
                    for (int j = 0; j < events.Count; ++j)
                        OnEventPublished(events[j], sourceData);
                }
                else
                    OnEventPublished(eventData, sourceData);
            }
        }
    }

    protected void CalcVelocity()
    {
        // The velocity is the sum of continuous effects, passed through the impact multipliers and
        // clamped to MinVelocity..MaxVelocity. For velocity stats the dirty flag stays set, so
        // each call recomputes and fires instant triggers until Think or SetVelocity clears it.
        if (!_dirtyVelocity)
            return;
        // Store old to determine if it needs triggered
        float oldVelocity = _velocityCache;

        // Get base
        _velocityCache = 0;
        {
            foreach (var modifier in _continuousEffects)
                _velocityCache += modifier.Value;
        }

        // Apply multipliers
        ApplyImpactMultipliers(ref _velocityCache);

        // Clamp to the velocity range
        _velocityCache = Mathf.Clamp(_velocityCache, MinVelocity, MaxVelocity);

        // This is a special case to support developer set velocities, since they might be momentary and not be detectable in Think
        if (VelocityStat)
            TriggerEventsInstant(_velocityCache, oldVelocity);
        else
            _dirtyVelocity = false;
    }

    protected void ApplyImpactMultipliers(ref float value)
    {
        // Local additive impacts
        float totalAdditive = 0;

        {
            foreach (var modifier in _impactMultipliers)
            {
                var multiplier = modifier.Value;
                // Only apply to the proper scenario
                if (!multiplier.ApplyNegative && value < 0
                    || !multiplier.ApplyPositive && value > 0
                    || multiplier.MinValue > Value || multiplier.MaxValue < Value)
                {
                    continue;
                }
                if (!multiplier.Compounding)
                {
                    totalAdditive += value * multiplier.Value;
                }
            }
        }
        // Applying the negative and positive diminishing impacts, this way each one has a chance to recover before being compounded.
        value = value + totalAdditive;
        {
            // Sign checks here use the value after the additive pass, so an additive that flips
            // the sign changes which compounding multipliers apply.
            foreach (var modifier in _impactMultipliers)
            {
                var multiplier = modifier.Value;
                // Only apply to the proper scenario
                if (!multiplier.ApplyNegative && value < 0
                    || !multiplier.ApplyPositive && value > 0
                    || multiplier.MinValue > Value || multiplier.MaxValue < Value)
                {
                    continue;
                }
                if (multiplier.Compounding)
                {
                    value = value + value * multiplier.Value;
                }
            }
        }
    }

    protected void ApplyImpactOffsets(ref float value)
    {
        // Offsets only move the value toward zero, never across it: 5 with offset -2 becomes 3,
        // and with -8 it becomes 0. Offsets with the same sign as the value are ignored.
        foreach (var impactOffset in _impactOffsets)
        {
            // Apply
            float offset = impactOffset.Value;
            if (value > 0 && offset < 0)
                value = Math.Max(value + offset, 0);
            else if (value < 0 && offset > 0)
                value = Math.Min(value + offset, 0);
        }
    }

    protected void Invalidate()
    {
        _dirtyVelocity = true;
        _needsOwnerUpdate = true;
    }

    public string GetFormattedInfoString()
    {
        StringBuilder stringBuilder = new StringBuilder();

        return stringBuilder.Append(GetValue().ToString()).ToString();
    }


    public bool IsVelocityStat()
    {
        return VelocityStat;
    }

    public void SuspendTriggers()
    {
        // Affects only instant triggers; trigger groups and derivative triggers still run in
        // Think.
        _triggersSuspended = true;
    }

    public void ResumeTriggers()
    {
        float value = GetValue();
        _triggersSuspended = false;
        // Re-evaluates instant triggers with equal old and new values, so change-only triggers
        // stay quiet while value triggers catch up with the current value.
        TriggerEventsInstant(value, value, EntityEffectSourceData.StatRelated);
    }
}
