/*
 * Sets a uniform local scale from the generated value, replacing the current scale rather than
 * multiplying it; for example, 1.5 gives (1.5, 1.5, 1.5).
 */
using UnityEngine;

using ParadoxNotion.Design;

[Name("Appearance/Scale Multiplier")]
public class SpawnMutatorScaleMultiplier : SpawnMutatorBase
{
    public IMutatorGenerator<float> Value;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Value == null)
            return;

        float scale = Value.GenerateValue(sourceData, random);
        go.transform.localScale = Vector3.one * scale;
    }
}
