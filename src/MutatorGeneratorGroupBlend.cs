using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Group Blend")]
public class MutatorGeneratorGroupBlend : IMutatorGenerator<Color>
{
    [AllowDerived]
    public List<IMutatorGenerator<Color>> Children = new List<IMutatorGenerator<Color>>();

    /// <summary>
    /// Averages the colours of all non-null children, alpha included, with equal weight.
    /// </summary>
    public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        Color out_color = Color.clear;
        int count = 0;
        for (int index = 0; index < Children.Count; index++)
        {
            var mutatorGeneratorBase = Children[index];
            if (mutatorGeneratorBase == null) continue;

            count++;
            out_color += mutatorGeneratorBase.GenerateValue(source, random, weight);
        }

        // If every child is null or the list is empty, count is zero and the colour stays clear.
        if (count > 0)
            out_color /= (float) count;
        
        return out_color;
    }
}
