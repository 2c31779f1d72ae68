/*
 * Holds the start, repeat and end event groups for one fluid trigger, together with the value,
 * velocity, time and change thresholds that decide when it fires. Initialize runs once per
 * instance. With RemoveOnEnd set, it adds to EndEvent a matching remove for each effect event in
 * StartEvent.
 */
using System;

[AOTClone(DoCopy = false, PublicOnly = true, RecursiveClone=true)]
[SDKScript]
public class FluidEventTriggerDefinition
{
    public EntityEventGroup StartEvent;
    public EntityEventGroup RepeatEvent;
    public EntityEventGroup EndEvent;

    public bool TriggerOnChange;

    public float MinValue = float.MinValue;
    public float MaxValue = float.MaxValue;
    public float RetriggerTime = 5f;
    
    public bool VelocityTrigger;
    public bool TimeTrigger;

    public float MinVelocity = float.MinValue;
    public float MaxVelocity = float.MaxValue;

    public float MinTime = float.MinValue;
    public float MaxTime = float.MaxValue;
	
	public bool HighPriority;
	public float MinDelta;
	public bool DeltaTrigger;

	public bool RemoveOnEnd;
	
	[NonSerialized]
    public float LastRetrigger;	//server only
    [NonSerialized]
    public float LastStartTrigger; //server and client
    [NonSerialized]
    public bool IsActive;

    private bool _initialized;

    /// <summary>
    /// Copies the runtime fields as well as the settings, but not _initialized. The clone's
    /// Initialize therefore runs its RemoveOnEnd step again on the end events it cloned.
    /// </summary>
    public virtual FluidEventTriggerDefinition Clone()
    {
        FluidEventTriggerDefinition target = new FluidEventTriggerDefinition();
        target.MinValue = this.MinValue;
        target.MaxValue = this.MaxValue;
        target.StartEvent = this.StartEvent.TryClone<EntityEventGroup>();
    	target.RepeatEvent = this.RepeatEvent.TryClone<EntityEventGroup>();
    	target.EndEvent = this.EndEvent.TryClone<EntityEventGroup>();

    	target.TriggerOnChange = this.TriggerOnChange;
        target.RetriggerTime = this.RetriggerTime;
        target.VelocityTrigger = this.VelocityTrigger;
        target.TimeTrigger = this.TimeTrigger;
        target.MinVelocity = this.MinVelocity;
        target.MaxVelocity = this.MaxVelocity;
        target.MinTime = this.MinTime;
        target.MaxTime = this.MaxTime;
        target.HighPriority = this.HighPriority;
        target.MinDelta = this.MinDelta;
        target.DeltaTrigger = this.DeltaTrigger;
        target.RemoveOnEnd = this.RemoveOnEnd;
        target.LastRetrigger = this.LastRetrigger;
        target.LastStartTrigger = this.LastStartTrigger;
        target.IsActive = this.IsActive;
        return target;
    }

    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;

        // This branch reads StartEvent.Events, so RemoveOnEnd needs StartEvent to be set. Only
        // EntityEventDataEntityEffect start events get a matching remove in EndEvent.
        if (RemoveOnEnd)
        {
            if (EndEvent == null)
            {
                EndEvent = new EntityEventGroup();
            }

            for (int i = 0; i < StartEvent.Events.Count; i++)
            {
                var startEvent = StartEvent.Events[i] as EntityEventDataEntityEffect;
                if (startEvent == null)
                {
                    continue;
                }

                EndEvent.Add(new EntityEventDataEntityEffect
                             {
                                Type = EEntityFluidEventType.RemoveEntityEffect,
                                Effect = startEvent.Effect
                             });
            }
        }


    }

    public bool SatisifedBy(float value)
    {
        // Both bounds are inclusive, and the defaults accept every value except NaN. The velocity
        // and time checks below work the same way.
        return value >= MinValue && value <= MaxValue;
    }

    public bool SatisifedByVelocity(float value)
    {
        return value >= MinVelocity && value <= MaxVelocity;
    }

    public bool SatisifedByTime(float value)
    {
        return value >= MinTime && value <= MaxTime;
    }

    public bool SatisifedByDelta(float value, float oldValue)
    {
    	// A strict comparison on the size of the change. With MinDelta 0, going from 5 to 5 does
    	// not pass, but going from 5 to 5.01 does.
    	return Math.Abs(value - oldValue) > MinDelta;
    }
}
