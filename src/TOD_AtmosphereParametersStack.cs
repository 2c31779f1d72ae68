/*
 * Blends the weighted TOD_AtmosphereParameters entries held in the base class's Stack into six
 * float parameters, then adjusts each with the modifier weights recorded by the modifier classes'
 * Apply calls. Each getter takes the weighted sum of its parameter over Stack, sums the weighted
 * values of Add modifiers, compounds Multiply modifiers by lerping a running factor, adds then
 * multiplies, and clamps the result. Modifier weights build up across Apply calls until ClearStack
 * empties them along with the base stack. The getters compute afresh on every read and keep no
 * cache.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute(Exclude = true)]
public class TOD_AtmosphereParametersStack : SkyboxStackBase<TOD_AtmosphereParameters>
{
    /// <summary>
    /// Maps each modifier to the total weight its Apply calls have added; there is one dictionary
    /// per parameter, so a modifier only changes the parameter whose dictionary it sits in.
    /// </summary>
    public readonly Dictionary<SkyboxModifier<float>, float> RayleighMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();
    public readonly Dictionary<SkyboxModifier<float>, float> MieMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();
    public readonly Dictionary<SkyboxModifier<float>, float> BrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();
    public readonly Dictionary<SkyboxModifier<float>, float> ContrastModifiers = new Dictionary<SkyboxModifier<float>, float>();
    public readonly Dictionary<SkyboxModifier<float>, float> DirectionalityModifiers = new Dictionary<SkyboxModifier<float>, float>();
    public readonly Dictionary<SkyboxModifier<float>, float> FogginessModifiers = new Dictionary<SkyboxModifier<float>, float>();

    public float RayleighMultiplier
    {
        get
        {
            // With an empty Stack the blend starts at 0; entries of 2 and 4 at weight 0.5 each
            // give 3.
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.RayleighMultiplier * weight;
            }
            // The factor starts at 1 and the additive sum at 0, so with no modifiers the blend
            // passes through unchanged apart from the clamp.
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.RayleighMultiplierModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                // Modifiers of any other type are skipped.
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    // Mathf.Lerp clamps its weight to [0, 1], so a Multiply modifier with Value 2
                    // at weight 0.5 gives 1.5, and summed weights above 1 act as full strength;
                    // Add weights are not clamped.
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            // Additions come before the factor, so the factor scales them too: 3 plus an Add of 1
            // at weight 0.5 is 3.5, times 1.5 is 5.25.
            start += add;
            start *= multiply;
            // Only negative results are cut, to 0.
            return Mathf.Clamp(start, 0f, float.MaxValue);
        }
    }

    /// <summary>
    /// Same blend as RayleighMultiplier, using each entry's MieMultiplier and the
    /// MieMultiplierModifiers weights.
    /// </summary>
    public float MieMultiplier
    {
        get
        {
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.MieMultiplier * weight;
            }
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.MieMultiplierModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            start += add;
            start *= multiply;
            return Mathf.Clamp(start, 0f, float.MaxValue);
        }
    }

    /// <summary>
    /// Same blend, using each entry's Brightness and the BrightnessModifiers weights, with the same
    /// lower bound of 0 only.
    /// </summary>
    public float Brightness
    {
        get
        {
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.Brightness * weight;
            }
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.BrightnessModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            start += add;
            start *= multiply;
            return Mathf.Clamp(start, 0f, float.MaxValue);
        }
    }

    /// <summary>
    /// Same blend, using each entry's Contrast and the ContrastModifiers weights.
    /// </summary>
    public float Contrast
    {
        get
        {
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.Contrast * weight;
            }
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.ContrastModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            start += add;
            start *= multiply;
            return Mathf.Clamp(start, 0f, float.MaxValue);
        }
    }

    /// <summary>
    /// Same blend, using Directionality and DirectionalityModifiers, but the final clamp differs.
    /// </summary>
    public float Directionality
    {
        get
        {
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.Directionality * weight;
            }
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.DirectionalityModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            start += add;
            start *= multiply;
            // Clamped to [0, 1] rather than only below, so the 5.25 from the RayleighMultiplier
            // example would return 1 here.
            return Mathf.Clamp(start, 0f, 1f);
        }
    }

    /// <summary>
    /// Same blend as Directionality for Fogginess, including the [0, 1] clamp.
    /// </summary>
    public float Fogginess
    {
        get
        {
            var start = 0f;
            foreach (var kv in Stack)
            {
                var item = kv.Key;
                var weight = kv.Value;
                start += item.Fogginess * weight;
            }
            var multiply = 1f;
            var add = 0f;
            foreach (var modifierWeight in this.FogginessModifiers)
            {
                var modifier = modifierWeight.Key;
                var weight = modifierWeight.Value;
                if (modifier.Type == SkyboxModifierType.Add)
                {
                    add += modifier.Value * weight;
                }
                else if (modifier.Type == SkyboxModifierType.Multiply)
                {
                    multiply = Mathf.Lerp(multiply, multiply * modifier.Value, weight);
                }
            }
            start += add;
            start *= multiply;
            return Mathf.Clamp(start, 0f, 1f);
        }
    }

    /// <summary>
    /// Clears the base stack first, then all six modifier dictionaries, so later Apply calls start
    /// again from zero weight.
    /// </summary>
    public override void ClearStack()
    {
        base.ClearStack();
        this.RayleighMultiplierModifiers.Clear();
        this.MieMultiplierModifiers.Clear();
        this.BrightnessModifiers.Clear();
        this.ContrastModifiers.Clear();
        this.DirectionalityModifiers.Clear();
        this.FogginessModifiers.Clear();
    }
}
