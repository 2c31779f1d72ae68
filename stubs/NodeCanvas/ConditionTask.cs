// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.ConditionTask, OnCheck with optional invert.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
	[Serializable]
	public abstract class ConditionTask : Task
	{
		[SerializeField] private bool _invert;

		///Binds agent and blackboard and returns OnCheck (inverted when set); false when the task can't bind.
		public bool CheckCondition(Component agent, IBlackboard blackboard) {
			if (!Set(agent, blackboard)) { return false; }
			return _invert ? !OnCheck() : OnCheck();
		}

		protected virtual bool OnCheck() { return true; }
	}
}
