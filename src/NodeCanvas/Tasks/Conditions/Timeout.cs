/*
 * A NodeCanvas condition that adds up frame time across its checks and passes once, when the total
 * reaches timeout.
 */
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace NodeCanvas.Tasks.Conditions
{
		[Category("✫ Utility")]
		[Description("Will return true after a specific amount of time has passed and false while still counting down")]
		public class Timeout : ConditionTask
		{
				public BBParameter<float> timeout = 1f;

				private float currentTime;

				protected override string info
				{
						get
						{
								return string.Format("Timeout {0}/{1}", currentTime.ToString("0.00"), timeout);
						}
				}

				protected override bool OnCheck()
				{
						// Time builds up only while the condition is being checked. At 60 checks
						// per second with a timeout of 1, it returns false about 60 times, then
						// true once, and then counts again from 0.
						if (this.currentTime >= this.timeout.value)
						{
								currentTime = 0;
								return true;
						}
						currentTime += Time.deltaTime;
						return false;
				}
		}
}
