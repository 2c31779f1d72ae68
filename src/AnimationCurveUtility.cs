/*
 * Static helpers for piecewise-linear keyframe data: one sets each tangent to the slope toward its
 * neighbour, the other samples a curve at whole times 0 to 24 into 25 keys.
 */
using UnityEngine;

public class AnimationCurveUtility
{
    public static void CalculateLinearTangents(Keyframe[] keys)
    {
        for (int i = 0; i < keys.Length; i++)
        {
            Keyframe key = keys[i];
            if (i > 0)
            {
                Keyframe leftKey = keys[i - 1];
                key.inTangent = (key.value - leftKey.value) / (key.time - leftKey.time);
            }

            if (i < keys.Length - 1)
            {
                Keyframe rightKey = keys[i + 1];
                key.outTangent = (rightKey.value - key.value) / (rightKey.time - key.time);
            }

            // Keyframe is a struct, so the edited copy must be stored back into the array.
            keys[i] = key;
        }
    }

    public static void ApproximateCurve(AnimationCurve source, out Keyframe[] resKeys)
    {
        // get linear approximation
        resKeys = new Keyframe[25];
        var last = -0.01f;
        for (int i = 0; i < 25; i++)
        {
            // Each value is at least 0.01 above the previous one, so the keys strictly increase;
            // e.g. samples 5 then 3 give 5 then 5.01.
            last = Mathf.Max(last + 0.01f, source.Evaluate(i));
            resKeys[i] = new Keyframe(i, last);
        }
    }
}
