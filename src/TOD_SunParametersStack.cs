/*
 * Computes the sun's mesh size, brightness and contrast in the same way for each. Every stacked
 * parameter set contributes its value times its weight, and these contributions are summed without
 * normalisation. The modifiers that registered themselves in the matching table are then applied.
 * Add modifiers contribute Value * weight to an offset, and Multiply modifiers lerp a running
 * factor toward factor * Value. The final value is (blended + added) * factor, clamped at zero.
 * ClearStack resets the base stack and all three tables.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_SunParametersStack : SkyboxStackBase<TOD_SunParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> MeshSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> MeshBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> MeshContrastModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float MeshSize
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_SunParameters, float> entry in base.Stack)
			{
				TOD_SunParameters parameters = entry.Key;
				// Looking the weight up again by key gives the same number as entry.Value.
				float weight = base.Stack[entry.Key];
				blended += parameters.MeshSize * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshSizeModifier in MeshSizeModifiers)
			{
				SkyboxModifier<float> modifier = meshSizeModifier.Key;
				float modifierWeight = meshSizeModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					// Because the lerp clamps the weight, a weight of 3 acts like a weight of 1.
					// With Value 0.5 at weight 1, the factor halves.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			// With blended 2, an Add of -3 at weight 1 and a factor of 1, the sum is -1, which
			// clamps to 0.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float MeshBrightness
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_SunParameters, float> entry in base.Stack)
			{
				TOD_SunParameters parameters = entry.Key;
				float weight = base.Stack[entry.Key];
				blended += parameters.MeshBrightness * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshBrightnessModifier in MeshBrightnessModifiers)
			{
				SkyboxModifier<float> modifier = meshBrightnessModifier.Key;
				float modifierWeight = meshBrightnessModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					// Multiply modifiers build on each other in dictionary order. A Value of 2 at
					// weight 1, followed by a Value of 3 at weight 1, gives a factor of 6.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float MeshContrast
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_SunParameters, float> entry in base.Stack)
			{
				TOD_SunParameters parameters = entry.Key;
				float weight = base.Stack[entry.Key];
				blended += parameters.MeshContrast * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshContrastModifier in MeshContrastModifiers)
			{
				SkyboxModifier<float> modifier = meshContrastModifier.Key;
				float modifierWeight = meshContrastModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			// Adding happens before scaling: with blended 1, an Add of 1 and a factor of 0.5, the
			// result is 1 rather than 1.5.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public override void ClearStack()
	{
		base.ClearStack();
		// The weights accumulate across Apply calls until these tables are cleared.
		MeshSizeModifiers.Clear();
		MeshBrightnessModifiers.Clear();
		MeshContrastModifiers.Clear();
	}
}
