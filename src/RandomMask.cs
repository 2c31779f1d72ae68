/*
 * Passes a spawn event when a random draw is below 1/FailsPerSuccess; a value of 4 makes the
 * threshold 0.25.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
[Serializable]
public class RandomMask : IMutatorMask
{
    public float FailsPerSuccess;
    public bool SatisfiedBy(SpawnEventSourceData sourceData, HurtRandom random)
    {
        return random.Float() < (1.0f / FailsPerSuccess);
    }
}
