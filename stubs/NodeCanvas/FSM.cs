// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.StateMachines FSM, FSMState, ActionState and AnyState.
// States enter/update/exit, outgoing FSMConnections are checked in order, the first passing one enters its target.
using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
	public class FSM : Graph
	{
		[NonSerialized] private FSMState _currentState;
		[NonSerialized] private FSMState _previousState;

		public FSMState currentState { get { return _currentState; } }
		public FSMState previousState { get { return _previousState; } }
		public string currentStateName { get { return _currentState != null ? _currentState.name : null; } }
		public string previousStateName { get { return _previousState != null ? _previousState.name : null; } }

		///Exits the current state and enters newState (also when it is the current one); false when not running or newState is null.
		public bool EnterState(FSMState newState) {
			if (!isRunning || newState == null) { return false; }
			if (_currentState != null) { _currentState.Exit(); }
			_previousState = _currentState;
			_currentState = newState;
			newState.Enter();
			return true;
		}

		///Enters the state of that name; null when there is none.
		public FSMState TriggerState(string stateName) {
			var state = allNodes.OfType<FSMState>().FirstOrDefault(s => s.name == stateName);
			if (state == null) { return null; }
			EnterState(state);
			return state;
		}

		public string[] GetStateNames() { return allNodes.OfType<FSMState>().Select(s => s.name).ToArray(); }

		protected override void OnGraphStarted() {
			EnterState(_previousState ?? primeNode as FSMState);
		}

		protected override void OnGraphStoped() {
			if (_currentState != null) { _currentState.Exit(); }
			_previousState = null;
			_currentState = null;
		}
	}

	[Serializable]
	public abstract class FSMState : Node
	{
		///Customised: index of the state given by its machine (the equip machine numbers its ticked states from 1).
		public int StateIndex;

		///Delta of the current Update (0 on entering), handed to the state's actions.
		protected float deltaTime { get; private set; }
		public FSM FSM { get { return (FSM)graph; } }

		public void Enter() {
			deltaTime = 0f;
			status = Status.Running;
			OnEnter();
		}

		///Ticks the state: transitions are checked first; if none was taken and it still runs, OnUpdate.
		public void Update(float delta) {
			deltaTime = delta;
			if (CheckTransitions()) { return; }
			if (status != Status.Running) { return; }
			OnUpdate();
		}

		public void Exit() {
			status = Status.Resting;
			OnExit();
		}

		///Marks the state finished; transitions without a condition then pass.
		public void Finish(bool inSuccess = true) { status = inSuccess ? Status.Success : Status.Failure; }

		///Takes the first active outgoing transition whose condition passes (or that has none, once the state is no longer running).
		public bool CheckTransitions() {
			foreach (var c in outConnections.ToArray()) {
				var connection = c as FSMConnection;
				if (connection == null || !connection.isActive || connection.targetNode == null) { continue; }
				var condition = connection.condition;
				if ((condition != null && condition.CheckCondition(graphAgent, graphBlackboard)) || (condition == null && status != Status.Running)) {
					connection.status = Status.Success;
					connection.PerformTransition();
					return true;
				}
				connection.status = Status.Failure;
			}
			return false;
		}

		///Customised: spends up to delta seconds in the state and returns what is left for the next one. By default the state
		///is updated once and uses it all.
		public virtual float Think(float delta, EquipSession session) {
			Update(delta);
			return 0f;
		}

		protected virtual void OnEnter() { }
		protected virtual void OnUpdate() { }
		protected virtual void OnExit() { }
	}

	///A state running an action list: it finishes with the list's result.
	[Serializable]
	public class ActionState : FSMState
	{
		[SerializeField] private ActionList _actionList;
		public bool repeatStateActions;

		public ActionList actionList { get { return _actionList; } set { _actionList = value; } }

		public override void OnValidate(Graph assignedGraph) {
			if (_actionList == null) { _actionList = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel }; }
			_actionList.SetOwnerSystem(assignedGraph);
		}

		protected override void OnEnter() { OnUpdate(); }

		protected override void OnUpdate() {
			var result = _actionList.ExecuteAction(graphAgent, graphBlackboard, deltaTime);
			if (!repeatStateActions && result != Status.Running) { Finish(result == Status.Success); }
		}

		protected override void OnExit() { _actionList.EndAction(null); }
	}

	///A state that is never entered: its transitions are checked from whatever state is current.
	[Serializable]
	public class AnyState : FSMState
	{
		///Checks the transitions with this agent and blackboard and enters the first passing target (unless it is already current).
		public void Execute(Component agent, IBlackboard blackboard) {
			foreach (var c in outConnections.ToArray()) {
				var connection = c as FSMConnection;
				if (connection == null || !connection.isActive || connection.targetNode == null || connection.condition == null) { continue; }
				if (FSM.currentState == connection.targetNode) { continue; }
				if (connection.condition.CheckCondition(agent, blackboard)) {
					connection.PerformTransition();
					return;
				}
			}
		}
	}
}
