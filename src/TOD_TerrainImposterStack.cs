/*
 * Evaluates the ground and wall color gradients of every stacked imposter at t and blends them by
 * weight. It then applies the color modifiers that registered themselves for that channel. Add
 * modifiers add Value * weight, and Multiply modifiers lerp a white starting factor toward factor
 * * Value. The result, (blended + added) * factor, is not clamped, so its components can go above
 * 1 or below 0. ClearStack resets the base stack and both tables.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_TerrainImposterStack : SkyboxStackBase<TOD_TerrainImposter>
{
	public readonly Dictionary<SkyboxModifier<Color>, float> GroundColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> WallColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public Color GroundColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_TerrainImposter, float> entry in base.Stack)
		{
			TOD_TerrainImposter imposter = entry.Key;
			float weight = base.Stack[entry.Key];
			// Without normalisation, two imposters at weight 1 that both give grey 0.5 blend to
			// white 1.
			blended += imposter.GroundColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> groundColorModifier in GroundColorModifiers)
		{
			SkyboxModifier<Color> modifier = groundColorModifier.Key;
			float modifierWeight = groundColorModifier.Value;
			switch (modifier.Type)
			{
			case SkyboxModifierType.Add:
				added += modifier.Value * modifierWeight;
				break;
			case SkyboxModifierType.Multiply:
				// Colors multiply component by component, and Color.Lerp clamps the weight. A
				// Value of (0.5, 0.5, 0.5, 1) at weight 1 halves the RGB channels and keeps alpha.
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
				break;
			}
		}
		return (blended + added) * factor;
	}

	public Color WallColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_TerrainImposter, float> entry in base.Stack)
		{
			TOD_TerrainImposter imposter = entry.Key;
			float weight = base.Stack[entry.Key];
			blended += imposter.WallColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> wallColorModifier in WallColorModifiers)
		{
			SkyboxModifier<Color> modifier = wallColorModifier.Key;
			float modifierWeight = wallColorModifier.Value;
			switch (modifier.Type)
			{
			case SkyboxModifierType.Add:
				added += modifier.Value * modifierWeight;
				break;
			case SkyboxModifierType.Multiply:
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
				break;
			}
		}
		// With a blend of (0.2, 0.2, 0.2, 1), an Add of (1, 0, 0, 0) at weight 1 and a white
		// factor, the red channel reaches 1.2.
		return (blended + added) * factor;
	}

	public override void ClearStack()
	{
		base.ClearStack();
		GroundColorModifiers.Clear();
		WallColorModifiers.Clear();
	}
}
