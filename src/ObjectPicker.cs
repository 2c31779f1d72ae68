/*
 * Picks a value of T from level-banded weighted tables. Mapping holds bands, each with a
 * LevelLimit and a list of value/probability pairs. Pick takes the first band whose limit covers
 * the level, then makes a weighted draw within it. GenerateValue exposes this as a mutator
 * generator keyed on the spawn source's level.
 */
using System;
using System.Collections.Generic;

[SDKScript(Full = true)]
[Serializable]
public abstract class ObjectPicker<T> : IObjectPicker, IMutatorGenerator<T>
{
    [UnityEngine.SerializeField]
    private int _guiExpandIndex;

    /// <summary>
    /// Band order matters because Pick takes the first band with LevelLimit &gt;= level. With
    /// limits [10, 5], level 7 picks band 0 and level 12 falls through to band 1 only as the last
    /// band.
    /// </summary>
    public List<LevelObjectMapping<T>> Mapping = new List<LevelObjectMapping<T>>();


    [Serializable]
    public class LevelObjectMapping<T2>
    {
        [TOD_Min(0f)]
        public int LevelLimit = 1;

        public List<ProbabilityPair> ProbabilityPairs = new List<ProbabilityPair>();


        [Serializable]
        public class ProbabilityPair
        {
            public T2 Value;

            [TOD_Range(0f, 1f)]
            public float Probability = 1f;

            public bool LockProbability;

            public ProbabilityPair()
            {
                // Plain classes with a parameterless constructor get a fresh instance, so the pair
                // starts non-null. Unity objects, value types and classes without such a
                // constructor keep the default.
                if (typeof(T2).IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(typeof(T2)) && typeof(T2).GetConstructor(Type.EmptyTypes) != null)
                {
                    Value = (T2)Activator.CreateInstance(typeof(T2));
                }
                else
                {
                    Value = default(T2);
                }
            }
        }
    }

    public T Pick(ushort level, HurtRandom random)
    {
        ushort looplevel = level;
        for (var i = 0; i < Mapping.Count; ++i)
        {
            LevelObjectMapping<T> currentMapping = Mapping[i];
            // The last band takes any level above every limit, so a level never skips past a
            // non-empty Mapping.
            if (currentMapping.LevelLimit >= looplevel || i == Mapping.Count - 1)
            {
                float maxProb = 0;
                {
                    for (int j = 0; j < currentMapping.ProbabilityPairs.Count; j++)
                    {
                        var pair = currentMapping.ProbabilityPairs[j];
                        maxProb += pair.Probability;
                    }
                }
                // Probabilities act as relative weights and need not sum to 1. With weights 0.5
                // and 1.5, maxProb is 2, so a scaled draw of 1.2 passes the first sum (0.5) and
                // lands in the second pair (sum 2.0).
                float rand = random.Float() * maxProb;

                float probSum = 0;
                for (int j = 0; j < currentMapping.ProbabilityPairs.Count; j++)
                {
                    var pair = currentMapping.ProbabilityPairs[j];
                    probSum += pair.Probability;
                    // The last pair is returned regardless of rand, so a draw rounded just above
                    // the final sum still yields a value.
                    if (rand < probSum || j == currentMapping.ProbabilityPairs.Count - 1)
                    {
                        return pair.Value;
                    }
                }
            }
        }
        // Reached when Mapping is empty or the chosen band has no pairs; callers then get
        // default(T).
        UnityEngine.Debug.LogError("This should never happen - Mapping may be empty!");
        return default(T);
    }



    public void DrawGUI(object obj, string label)
    {
    }

    public T GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        return Pick(source.Level, random);
    }
}
