/*
 * Reads a shared ReferenceCurve at the source level or at a fixed input. It scales the result by a
 * rarity curve and Mutliplier, can add random upward variance, and can round.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Float/Reference Curve")]
[SDKScript(CopyToString = true)]
public class MutatorGeneratorFloatFromReferenceCurve : IMutatorGenerator<float>
{
    public ReferenceCurve Value;
    public bool RoundToInt;
    public float RandomVariancePercent;
    public AnimationCurve RarityScaler = AnimationCurve.Linear(0, 1, 1, 1);
    public float Mutliplier = 1.0f;
    public float CurveInputOverride = -1f;

    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // With no curve assigned, a warning is logged and 0 is returned.
        if (Value == null)
        {
            Debug.LogWarning("Missing reference curve in generator");
            return 0;
        }

        // CurveInputOverride is used only when above 0, so the default -1 or 0 falls back to
        // source.Level.
        float outputValue = Value.Calculate(CurveInputOverride > 0f ? CurveInputOverride : source.Level);
        outputValue *= RarityScaler.Evaluate(source.GetRarityFloat()) * Mutliplier;
        if (RandomVariancePercent > 0)
        {
            // Example: value 10, RandomVariancePercent 0.2 and a draw of 0.5 give 10 + 0.5 × 2 =
            // 11.
            outputValue += (random.Float() * (outputValue * RandomVariancePercent));
        }
        if (RoundToInt)
        {
            // Results between 0.01 and 1 become 1 so small positive values are not rounded down to
            // 0. Other values use Mathf.RoundToInt.
            if (outputValue > 0.01f && outputValue < 1)
                outputValue = 1;
            else
                outputValue = Mathf.RoundToInt(outputValue);
        }

        return outputValue;
    }
    
    /// <summary>
    /// Shows the curve's name for display.
    /// </summary>
    public override string ToString()
    {
        return Value != null ? $"Ref Curve: {Value.name}" : "Value null";
    }
}
