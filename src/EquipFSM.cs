/*
 * Drives an equipment state machine by hand: a caller advances it by time through Think, which
 * lets the current state spend the delta and reports each state change to the session handler. On
 * start, each EquipTickedState node gets a byte index counting from 1, so a state can be sent and
 * restored as an index plus normalized time through GetStateData and SetStateData. Stat bindings
 * scale entity stat values and push them into local blackboard variables. Bound variables can also
 * be written to and read from a uLink BitStream, and reads fill a BlackboardCache that
 * UpdateStatBoundVarsFromCache later replays by binding position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;
using NodeCanvas;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using NodeCanvas.StateMachines;

[SDKScript(Full = true)]
[HurtDBPublish]
public class EquipFSM : FSM {
	/// <summary>
	/// Goes up by one per Think call that saw at least one transition, not per transition; as a
	/// byte it wraps from 255 back to 0.
	/// </summary>
	public byte LoopIndex;
	public EquipFSM Prefab;
	public List<BlackboardStatBinding> BlackboardStatBindings = new List<BlackboardStatBinding> ();
	
	/// <summary>
	/// Filled in OnGraphStarted; key 0 is never assigned.
	/// </summary>
	private readonly Dictionary<byte, EquipTickedState> _states = new Dictionary<byte, EquipTickedState> ();
	
	public EquipFSM ()
	{
		RegisterForUpdates = false;	    //wont update on its own
	}
	
	/// <summary>
	/// Left empty, so the base update does nothing here and the machine moves only when Think is
	/// called.
	/// </summary>
	protected override void OnGraphUpdate ()
	{
	}
	
	
	public float Think (float delta, EquipSession session)
	{
		if (currentState == null) {
			Debug.LogError ("Current FSM State is or became null. Stopping FSM...");
			return 0f;
		}
		
		// A flag despite its name: true once any pass changed state.
		bool numTransitions = false;
		// At most 10 passes, and each pass hands the leftover time to the current state. With
		// delta 0.5, a state that uses 0.3 and transitions returns 0.2; the next state uses that
		// 0.2, returns 0, and the loop stops.
		for (int i = 0; i < 10 && delta > 0f; i++) {
			var lastState = currentState;
			delta = currentState.Think (delta, session);
			if (currentState != lastState) {
				numTransitions = true;
				// The handler gets the new state's index and the time still left after the change.
				session.Handler.OnTransition ((byte)currentState.StateIndex, delta);
			}
		}
		
		if (numTransitions) {
			this.LoopIndex++;
		}
		
		// Time left after 10 passes is logged and also returned to the caller.
		if (delta > 0f) {
			Debug.Log ("Didn't finish in 10 operations");
		}
		
		return delta;
	}

	protected override void OnGraphStarted ()
	{
		_states.Clear ();
		
		// Indices follow allNodes order, so two machines agree on an index only if their graphs
		// list ticked states in the same order.
		byte index = 1;
		for (int i = 0; i < allNodes.Count; i++) {
			var tickedState = allNodes[i] as EquipTickedState;
			if (tickedState != null) {
			    tickedState.StateIndex = index;
			    _states.Add (index++, tickedState);
			}
		}
		
		// AnyState nodes run once here, before the first state is entered.
		foreach (var anyState in allNodes.OfType<AnyState> ()) {
			anyState.Execute (this.agent, this.blackboard);
		}
		
		// Resumes the previous state when one is set; otherwise starts at the prime node.
		EnterState (previousState ?? (FSMState)primeNode);
	}

	public void GetStateData (out byte state, out float normalizedTime)
	{
		// Assumes the current state is an EquipTickedState; any other state type throws on this
		// cast.
		var ticked = (EquipTickedState)currentState;
		state = (byte)ticked.StateIndex;
		normalizedTime = ticked.GetNormalizedTime ();
	}

	/// <summary>
	/// An unknown index logs a message and returns null, leaving the current state as it was.
	/// </summary>
	public EquipTickedState SetStateData (byte state, float normalizedTime, bool carryNormalizedTime = false)
	{
		EquipTickedState requestedState;
		if (!_states.TryGetValue (state, out requestedState)) {
			Debug.Log ("No matching state in state machine for equip " + state);
			return null;
		} else if (carryNormalizedTime && requestedState.InheritNormalizedTime) {
			var lastNormalizedTime = ((EquipTickedState)currentState).GetNormalizedTime ();
			EnterState (requestedState);
			requestedState.SetNormalizedTime (lastNormalizedTime);
		} else {
			EnterState (requestedState);
			requestedState.SetNormalizedTime (normalizedTime);
		}
		
		return requestedState;
	}
	
	public void OnCorrection ()
	{
	    ((EquipTickedState)currentState).OnCorrection ();
	}

	internal string GetStateByIndex (byte index)
	{
	    // Uses the indexer directly, so an unknown index throws instead of returning null as
	    // SetStateData does.
	    return _states[index].name;
	}

	/// <summary>
	/// Applies one changed stat to every binding whose Effect matches; bindings with no variable
	/// name or no effect are skipped.
	/// </summary>
	public void UpdateStatIfBound (EntityFluidEffectKey key, float newValue)
    {
        for (int i = 0; i < BlackboardStatBindings.Count; i++)
        {
            var binding = BlackboardStatBindings[i];
            if (string.IsNullOrEmpty(binding.VariableName) || binding.Effect == null)
                continue;
            if (binding.Effect == key)
            {
                SetBoundBlackboardVariable(binding, newValue);
            }
        }
    }

	public void UpdateStatBoundVars (EntityStats entityStats)
	{
	    for (int i = 0; i < BlackboardStatBindings.Count; i++)
	    {
	        var binding = BlackboardStatBindings[i];
	        if (string.IsNullOrEmpty(binding.VariableName) || binding.Effect == null)
	            continue;

	        var fluidEffect = entityStats.GetFluidEffect (binding.Effect);
	        if (fluidEffect == null)
	        {
	            Debug.LogWarning ("Player doesn't have stat with state machine binding " + binding.Effect.name);
                continue;
	        }
	        var value = fluidEffect.GetValue (true);
		    SetBoundBlackboardVariable (binding, value);
	    }
	}

    /// <summary>
    /// Scales as value × pre-multiplier, optionally inverted, then × final multiplier. A stat of 4
    /// with pre 2, OneOverX and final 10 gives 8, then 0.125, then 1.25. An int variable gets the
    /// truncated value 1. A missing variable is ignored silently.
    /// </summary>
    private void SetBoundBlackboardVariable(BlackboardStatBinding binding, float value)
    {
        value *= binding.ValuePreMultiplier;
        if (binding.OneOverX)
            value = 1f/value;
        value *= binding.FinalMultiplier;
        Variable fsmVariable;
        var localBlackboardSource = (BlackboardSource) blackboard;
        if (localBlackboardSource.variables.TryGetValue (binding.VariableName, out fsmVariable))
        {
            if (fsmVariable.varType == typeof (float))
            {
                var fsmFloat = (Variable<float>) fsmVariable;
                fsmFloat.SetValue (value);
            }
            else if (fsmVariable.varType == typeof (int))
            {
                var fsmInt = (Variable<int>) fsmVariable;
                fsmInt.SetValue ((int) value);
            }
            else if (fsmVariable.varType == typeof (double))
            {
                var fsmFloat = (Variable<double>) fsmVariable;
                fsmFloat.SetValue (value);
            }
            else
            {
                Debug.LogWarningFormat ("Variable type not supported by stat bindings: {0}({1})", fsmVariable.name, fsmVariable.varType.FullName);
            }
        }
    }

    public void WriteBoundBlackboardToStream(uLink.BitStream stream)
    {
        for (int i=0; i<BlackboardStatBindings.Count; i++)
        {
            var binding = BlackboardStatBindings[i];
            Variable fsmVariable;
            // A missing variable or an unsupported type writes nothing, so the stream holds values
            // only for bindings that resolve.
            if (!localBlackboard.variables.TryGetValue (binding.VariableName, out fsmVariable))
                continue;
            if (fsmVariable.varType == typeof (bool))
            {
                var fsmBool = (Variable<bool>) fsmVariable;
                stream.WriteBoolean(fsmBool.GetValue());
            }
            else if (fsmVariable.varType == typeof (int))
            {
                var fsmInt = (Variable<int>) fsmVariable;
                stream.WriteInt32(fsmInt.GetValue());
            }
            else if (fsmVariable.varType == typeof (float))
            {
                var fsmFloat = (Variable<float>) fsmVariable;
                stream.WriteSingle(fsmFloat.GetValue());
            }
            else if (fsmVariable.varType == typeof (double))
            {
                var fsmDouble = (Variable<double>) fsmVariable;
                stream.WriteDouble(fsmDouble.GetValue());
            }
        }
    }

    /// <summary>
    /// Must be given a stream written by WriteBoundBlackboardToStream over the same bindings and
    /// variable types, since values are read back in binding order with no type marker; each value
    /// read is also appended to newCache.Data.
    /// </summary>
    public void ReadBoundBlackboardFromStream(uLink.BitStream stream, BlackboardCache newCache)
    {
        for (int i=0; i<BlackboardStatBindings.Count; i++)
        {
            var binding = BlackboardStatBindings[i];
            Variable fsmVariable;
            if (!localBlackboard.variables.TryGetValue (binding.VariableName, out fsmVariable))
                continue;
            if (fsmVariable.varType == typeof (bool))
            {
                var fsmBool = (Variable<bool>) fsmVariable;
                var value = stream.ReadBoolean();
                fsmBool.SetValue(value);
                newCache.Data.Add(value);
            }
            else if (fsmVariable.varType == typeof (int))
            {
                var fsmInt = (Variable<int>) fsmVariable;
                var value = stream.ReadInt32();
                fsmInt.SetValue(value);
                newCache.Data.Add(value);
            }
            else if (fsmVariable.varType == typeof (float))
            {
                var fsmFloat = (Variable<float>) fsmVariable;
                var value = stream.ReadSingle();
                fsmFloat.SetValue(value);
                newCache.Data.Add(value);
            }
            else if (fsmVariable.varType == typeof (double))
            {
                var fsmDouble = (Variable<double>) fsmVariable;
                var value = stream.ReadDouble();
                fsmDouble.SetValue(value);
                newCache.Data.Add(value);
            }
        }
    }

    public void UpdateStatBoundVarsFromCache(BlackboardCache blackboardCache)
    {
        for (int i=0; i<BlackboardStatBindings.Count; i++)
        {
            var binding = BlackboardStatBindings[i];
            // Cache entry i is taken for binding i before the variable lookup, so the cache needs
            // at least one entry per binding. The unboxing casts below need the stored value's
            // exact type.
            var data = blackboardCache.Data[i];
            Variable fsmVariable;
            if (!localBlackboard.variables.TryGetValue (binding.VariableName, out fsmVariable))
                continue;
            if (fsmVariable.varType == typeof (bool))
            {
                var fsmBool = (Variable<bool>) fsmVariable;
                fsmBool.SetValue((bool)data);
            }
            else if (fsmVariable.varType == typeof (int))
            {
                var fsmInt = (Variable<int>) fsmVariable;
                fsmInt.SetValue((int)data);
            }
            else if (fsmVariable.varType == typeof (float))
            {
                var fsmFloat = (Variable<float>) fsmVariable;
                fsmFloat.SetValue((float)data);
            }
            else if (fsmVariable.varType == typeof (double))
            {
                var fsmDouble = (Variable<double>) fsmVariable;
                fsmDouble.SetValue((double)data);
            }
        }
    }

	/// <summary>
	/// Forces the local blackboard, which the stream and cache methods read through
	/// localBlackboard.
	/// </summary>
	public override bool useLocalBlackboard { get { return true; } }
}

public class EquipEventData {
	public EquipSession Session;
	public float EntityTimeFluid;
}
