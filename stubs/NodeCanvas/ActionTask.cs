// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.ActionTask (runs OnExecute, then OnUpdate on each
// tick while Running, until EndAction) and ActionList (a list of actions run in parallel or in sequence).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
	[Serializable]
	public abstract class ActionTask : Task
	{
		[NonSerialized] private Status _status = Status.Resting;

		public bool isRunning { get { return _status == Status.Running; } }
		///Time the action has been running (sum of the deltas it was ticked with).
		public float elapsedTime { get; private set; }

		///Starts the action (OnExecute, then a first OnUpdate) or, while it runs, ticks it with deltaTime; returns its status.
		public Status ExecuteAction(Component agent, IBlackboard blackboard, float deltaTime = 1f) {
			if (_status == Status.Running) {
				elapsedTime += deltaTime;
				OnUpdate(deltaTime);
				return _status;
			}
			if (!Set(agent, blackboard)) { return _status = Status.Failure; }
			elapsedTime = 0f;
			_status = Status.Running;
			OnExecute();
			if (_status == Status.Running) { OnUpdate(deltaTime); }
			return _status;
		}

		///Ends the running action: true success, false failure, null interrupted (back to Resting).
		public void EndAction(bool? success) {
			if (_status != Status.Running) { return; }
			_status = success == true ? Status.Success : success == false ? Status.Failure : Status.Resting;
			OnStop();
		}

		protected virtual void OnExecute() { }
		protected virtual void OnUpdate(float deltaTime = 1f) { }
		protected virtual void OnStop() { }
		///Customised hook: the owning state was corrected to a new time.
		public virtual void OnCorrection() { }
	}

	[Serializable]
	public class ActionList : ActionTask
	{
		public enum ActionsExecutionMode { ActionsRunInSequence, ActionsRunInParallel }

		public ActionsExecutionMode executionMode = ActionsExecutionMode.ActionsRunInParallel;
		public List<ActionTask> actions = new List<ActionTask>();
		[NonSerialized] private readonly List<ActionTask> _finished = new List<ActionTask>();
		[NonSerialized] private int _current;

		protected override string OnInit() {
			foreach (var action in actions) { if (action != null) { action.SetOwnerSystem(ownerSystem); } }
			return null;
		}

		protected override void OnExecute() { _finished.Clear(); _current = 0; }

		protected override void OnUpdate(float deltaTime = 1f) {
			if (executionMode == ActionsExecutionMode.ActionsRunInParallel) {
				for (var i = 0; i < actions.Count; i++) {
					var action = actions[i];
					if (action == null || _finished.Contains(action)) { continue; }
					var s = action.ExecuteAction(agent, blackboard, deltaTime);
					if (!isRunning) { return; }
					if (s == Status.Failure) { EndAction(false); return; }
					if (s != Status.Running) { _finished.Add(action); }
				}
				if (_finished.Count >= CountActions()) { EndAction(true); }
				return;
			}
			while (_current < actions.Count) {
				var action = actions[_current];
				if (action == null) { _current++; continue; }
				var s = action.ExecuteAction(agent, blackboard, deltaTime);
				if (!isRunning || s == Status.Running) { return; }
				if (s == Status.Failure) { EndAction(false); return; }
				_current++;
				deltaTime = 0f;
			}
			EndAction(true);
		}

		protected override void OnStop() {
			foreach (var action in actions) { if (action != null) { action.EndAction(null); } }
		}

		int CountActions() { var n = 0; foreach (var a in actions) { if (a != null) { n++; } } return n; }
	}
}
