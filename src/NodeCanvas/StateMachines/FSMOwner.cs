using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
	///<summary>The Graph owner component for FSMs</summary>
	[AddComponentMenu("NodeCanvas/FSM Owner")]
	public class FSMOwner : GraphOwner<FSM> {

		///<summary>The current state name of the running graph</summary>
		public string currentStateName{ get {return behaviour? behaviour.currentStateName : null;} }
		///<summary>The previous state name of the running graph</summary>
		public string previousStateName{ get {return behaviour? behaviour.previousStateName : null;} }

		///<summary>Triggers a state of the running graph</summary>
		public FSMState TriggerState(string stateName){
			// Returns null when no graph is running.
			if (behaviour != null){
				return behaviour.TriggerState(stateName);
			}
			return null;
		}

		///<summary>Returns the state names available of the running graph</summary>
		public string[] GetStateNames(){
			// Returns null rather than an empty array when no graph is running.
			if (behaviour != null){
				return behaviour.GetStateNames();
			}
			return null;
		}
	}
}
