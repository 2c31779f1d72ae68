/*
 * A NodeCanvas condition that passes at random on each check, with a chance equal to probability
 * divided by maxValue.
 */
using System;
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Random = UnityEngine.Random;

namespace NodeCanvas.Tasks.Conditions
{
        [Category("✫ Utility")]
        [Description("Return true or false based on the probability settings. Outcome is calculated EACH time this is checked")]
        public class Probability : ConditionTask
        {
                public BBParameter<float> probability = (BBParameter<float>)0.5f;
                public BBParameter<float> maxValue = (BBParameter<float>)1f;

                protected override string info
                {
                        get
                        {
                                // A probability of 0.5 with a maxValue of 1 displays as 50%.
                                return (probability.value / maxValue.value * 100) + "%";
                        }
                }

                protected override bool OnCheck()
                {
                        // A draw in 0..maxValue passes when it is at or below probability: with 30
                        // and 100 it passes about 30% of the time, and with a probability of
                        // maxValue or more it always passes.
                        return (Random.Range(0.0f, maxValue.value) <= probability.value);
                }
        }
}
