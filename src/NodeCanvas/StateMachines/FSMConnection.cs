using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
	///<summary>A connection for state machine nodes</summary>
	public class FSMConnection : Connection, ITaskAssignable<ConditionTask>, ITaskAssignable {

		[SerializeField]
		private ConditionTask _condition;

		///<summary>Performs the transition. This is called for each connection of the state by the state</summary>
		public void PerformTransition(){
			(this.graph as FSM).EnterState( (FSMState)targetNode );
		}

		///<summary>The transition condition</summary>
		public ConditionTask condition{ get {return _condition;} set {_condition = value;} }
		/// <summary>
		/// Exposes the condition through ITaskAssignable; assigning a task that is not a
		/// ConditionTask throws.
		/// </summary>
		public Task task
		{
			get
			{
				return condition;
			}
			set
			{
				condition = (ConditionTask) value;
			}
		}
	}
}
