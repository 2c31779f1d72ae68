/*
 * A NodeCanvas condition that is declared to receive custom events and that shows the event name
 * and expected value in its info. Its OnCheck returns false on every check.
 */
using System;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;


namespace NodeCanvas.Tasks.Conditions
{
		[Category("✫ Utility")]
		[Description("Check if an event is received and it's value is equal to specified value, then return true for one frame")]
		[EventReceiver(new string[]
		{
								"OnCustomEvent"
		})]
		public class CheckEventValue<T> : ConditionTask<GraphOwner>
		{
				[RequiredField]
				public BBParameter<string> eventName;

				public BBParameter<T> value;

				protected override string info
				{
						get
						{
								// Builds the editor label from the blackboard parameters, for
								// example: Event [name].value == 5.
								return "Event [" + this.eventName + "].value == " + value;
						}
				}

				protected override bool OnCheck()
				{
						return false;
				}
		}
}
