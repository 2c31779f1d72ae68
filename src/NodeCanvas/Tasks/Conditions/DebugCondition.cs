/*
 * A NodeCanvas condition whose check returns false every time; as its description says, inverting
 * it yields true.
 */
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;


namespace NodeCanvas.Tasks.Conditions
{
		[Category("✫ Utility")]
		[Description("Simply use to debug return true or false by inverting the condition if needed")]
		public class DebugCondition : ConditionTask
		{
				protected override bool OnCheck()
				{
						return false;
				}
		}
}
