/*
 * Computes star size and brightness in two steps. First it blends the value of every stacked
 * parameter set by that set's weight. Then it applies the modifiers that registered their
 * accumulated weights in the matching table. Additive modifiers add Value * weight, and
 * multiplicative modifiers move a running factor toward factor * Value by their weight. The
 * result, (blended + added) * factor, is clamped at zero. ClearStack empties both tables along
 * with the base stack.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_StarParametersStack : SkyboxStackBase<TOD_StarParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> SizeModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> BrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float Size
	{
		get
		{
			// The weights are not normalised, so two sets with a size of 1 at weight 1 each blend
			// to 2.
			float blended = 0f;
			foreach (KeyValuePair<TOD_StarParameters, float> entry in base.Stack)
			{
				TOD_StarParameters parameters = entry.Key;
				float weight = base.Stack[entry.Key];
				blended += parameters.Size * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> sizeModifier in SizeModifiers)
			{
				SkyboxModifier<float> modifier = sizeModifier.Key;
				float modifierWeight = sizeModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					// Mathf.Lerp clamps the weight to the range 0 to 1. A Multiply modifier with
					// Value 2 at weight 0.5 moves the factor from 1 to 1.5, and a second identical
					// modifier moves it to 2.25.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			// With blended 1, one Add of 0.5 at weight 1 and a factor of 2, the result is 3. A
			// negative sum clamps to 0.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float Brightness
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_StarParameters, float> entry in base.Stack)
			{
				TOD_StarParameters parameters = entry.Key;
				float weight = base.Stack[entry.Key];
				blended += parameters.Brightness * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> brightnessModifier in BrightnessModifiers)
			{
				SkyboxModifier<float> modifier = brightnessModifier.Key;
				float modifierWeight = brightnessModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					// Brightness uses the same rule as size: a weight of 0 leaves the factor
					// unchanged, and a weight of 1 or more multiplies it by the full Value.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public override void ClearStack()
	{
		base.ClearStack();
		SizeModifiers.Clear();
		BrightnessModifiers.Clear();
	}
}
