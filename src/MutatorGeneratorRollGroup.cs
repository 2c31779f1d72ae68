/*
 * Picks one value of T through a GenericRollGroup, using the source's rarity float.
 */
using System.Collections.Generic;
using System.Linq;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full = true)]
[AutoFillGenericPicker]
[Name("Generic Random Picker")]
public class MutatorGeneratorRollGroup<T> : IMutatorGenerator<T>
{
    public GenericRollGroup<T> RollGroup = new GenericRollGroup<T>();
    /// <summary>
    /// A buffer kept between calls and cleared at the start of each one.
    /// </summary>
    private List<T> _resultBuffer = new List<T>();

    public T GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // Overwrites RollCount on the stored roll group each call, so exactly one roll is asked
        // for.
        RollGroup.RollCount = 1;
        _resultBuffer.Clear();
        RollGroup.Roll(_resultBuffer, random, source.GetRarityFloat());
        // Gives default(T) when the roll produces nothing.
        return _resultBuffer.FirstOrDefault();
    }

    public override string ToString()
    {
        // Example text: "Color| RollGroup (3)" for a Color picker with three records.
        return typeof(T).Name + "|" + (RollGroup != null ? $" RollGroup ({RollGroup.Records.Count})" : string.Empty);
    }
}
