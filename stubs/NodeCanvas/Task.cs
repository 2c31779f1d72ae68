// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.Task, the base of action and condition tasks
// (agent, blackboard binding, owner system, OnInit), with Status, ITaskSystem and ITaskAssignable.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
	public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3 }

	///What owns and runs tasks (a graph): the agent and blackboard they work with.
	public interface ITaskSystem
	{
	}

	public interface ITaskAssignable { Task task { get; set; } }
	public interface ITaskAssignable<T> : ITaskAssignable where T : Task { }

	[Serializable]
	public abstract class Task
	{
		[NonSerialized] private ITaskSystem _ownerSystem;
		[NonSerialized] private Component _agent;
		[NonSerialized] private IBlackboard _blackboard;
		[NonSerialized] private bool _initialised;

		///The type the agent must be (or have as component); null takes any agent.
		public virtual Type agentType { get { return null; } }
		public Component agent { get { return _agent; } }
		public IBlackboard blackboard { get { return _blackboard; } }
		public ITaskSystem ownerSystem { get { return _ownerSystem; } }
		///Short text shown for the task.
		protected virtual string info { get { return GetType().Name; } }
		public string summaryInfo { get { return info; } }

		public void SetOwnerSystem(ITaskSystem newOwnerSystem) { _ownerSystem = newOwnerSystem; }

		///Called once per new agent; a non-null result is an error that keeps the task from running.
		protected virtual string OnInit() { return null; }

		///Binds agent and blackboard (BBParameter fields too); false when the agent can't be resolved or OnInit fails.
		protected bool Set(Component newAgent, IBlackboard newBlackboard) {
			if (!ReferenceEquals(newBlackboard, _blackboard) || newBlackboard == null) {
				_blackboard = newBlackboard;
				BBParameter.SetBBFields(this, newBlackboard);
			}
			var type = agentType;
			if (newAgent != null && type != null && !type.IsInstanceOfType(newAgent)) {
				newAgent = newAgent.GetComponent(type);
			}
			if (type != null && newAgent == null) {
				Debug.LogError("Task " + GetType().Name + " needs an agent of type " + type.Name);
				return false;
			}
			if (!_initialised || !ReferenceEquals(newAgent, _agent)) {
				_agent = newAgent;
				_initialised = true;
				var error = OnInit();
				if (error != null) {
					Debug.LogError("Task " + GetType().Name + " failed to initialise: " + error);
					_initialised = false;
					return false;
				}
			}
			return true;
		}

		public override string ToString() { return summaryInfo; }
	}
}
