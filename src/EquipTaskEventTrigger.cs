/*
 * Decides when an equip event should fire by comparing the elapsed tick time of a shared
 * EquipTickedState with trigger times scaled from the state's duration. OnExecute turns the
 * fractional TriggerValue and TriggerValueEnd into absolute times. IsSatisfied is then polled and
 * reports whether to fire and by how much time the trigger was overshot. OnCorrection marks the
 * Trigger and Between modes as already fired once time has moved past them. SetState hands the
 * same state to every handler that accepts one.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;

[SDKScript(Full = true)]
public class EquipTaskEventTrigger : ActionTask
{
    protected EquipTickedState _state;
    public ETaskEventTriggerMode Mode;
    public ETaskEventExecutionScope Scope;
    
    private bool _hasFired;
    public BBParameter<float> TriggerValue = new BBParameter<float>();
    public BBParameter<float> TriggerValueEnd = new BBParameter<float>();
    [AllowDerived]
    public List<IEquipEventHandler> EventHandlers = new List<IEquipEventHandler>();
    
    private float _triggerValueTemp;
    private float _triggerValueEndTemp;

    protected override void OnExecute()
    {
        _hasFired = false;
        // Fractions become absolute times here. With DurationTemp 2 and TriggerValue 0.25, the
        // trigger time is 0.5.
        _triggerValueTemp = _state.DurationTemp * TriggerValue.value;
        _triggerValueEndTemp = _state.DurationTemp * TriggerValueEnd.value;
    }

    ///<summary>
    ///Returns true if the trigger is considered 'satisfied'.
    ///Additionally returns how much time is left, counting from execution time to the triggered time
    ///</summary>
    public bool IsSatisfied(out float deltaLeftOnExecute)
    {
        if (Mode == ETaskEventTriggerMode.Trigger)
        {
            // This is the overshoot past the trigger time. With trigger 0.5 and elapsed 0.6 it is
            // 0.1, and only the first positive value fires.
            deltaLeftOnExecute = _state.TickTimeElapsed - _triggerValueTemp;
            if ( !_hasFired && deltaLeftOnExecute > 0)
            {
                _hasFired = true;
                return true;
            }
        } else if (Mode == ETaskEventTriggerMode.After)
        {
            // After fires on every poll once the trigger time is reached, because _hasFired is set
            // here but never checked.
            if ( _triggerValueTemp <= _state.TickTimeElapsed)
            {
                deltaLeftOnExecute = 0f;
                _hasFired = true;
                return true;
            }
        }
        else if (Mode == ETaskEventTriggerMode.Before)
        {
            // Before fires on every poll until the trigger time is reached, with no overshoot
            // reported.
            if (_triggerValueTemp > _state.TickTimeElapsed)
            {
                deltaLeftOnExecute = 0f;
                _hasFired = true;
                return true;
            }
        } else if (Mode == ETaskEventTriggerMode.Between)
        {
            // Fires on every poll strictly inside the window, or once if the end was passed
            // without firing. For a window of 0.5 to 1.0 with elapsed 1.2, it fires once with 0.2
            // left.
            if (  (_triggerValueTemp < _state.TickTimeElapsed  && _triggerValueEndTemp > _state.TickTimeElapsed) 
                  || (!_hasFired && _triggerValueEndTemp <= _state.TickTimeElapsed )   )
            {
                if (_triggerValueEndTemp <= _state.TickTimeElapsed)
                {
                    deltaLeftOnExecute = _state.TickTimeElapsed - _triggerValueEndTemp;
                }
                else
                {
                    deltaLeftOnExecute = 0;
                }
                _hasFired = true;
                return true;
            }
        }

        deltaLeftOnExecute = 0f;
        return false;
    }

    public void SetState(EquipTickedState state)
    {
        _state = state;
        for (int i = 0; i < EventHandlers.Count; i++)
        {
            if (EventHandlers[i] is IEquipTaskSetParent set)
            {
                set.SetState(state);
            }
        }
    }

    public override void OnCorrection()
    {
        if (Mode == ETaskEventTriggerMode.Trigger && _state.TickTimeElapsed > _triggerValueTemp)
        {
            _hasFired = true;
        } else if (Mode == ETaskEventTriggerMode.Between && _state.TickTimeElapsed > _triggerValueEndTemp)
        {
            _hasFired = true;
        }
    }
}
