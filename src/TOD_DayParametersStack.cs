/*
 * Blends several weighted day-parameter sets into single sky, light, fog and ambient values, then
 * adjusts each value with weighted modifiers. The modifier classes' Apply methods fill the eleven
 * per-property dictionaries and accumulate each modifier's weight. The color Evaluate methods, at
 * time t, and the float properties then read both the base stack and these dictionaries. Every
 * value follows the same formula: a weighted sum of the base values, plus the weighted Add
 * modifier values, times a factor built from the Multiply modifiers. ClearStack empties the base
 * stack and all the dictionaries, so weights from one pass do not carry into the next.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_DayParametersStack : SkyboxStackBase<TOD_DayParameters>
{
	/// <summary>
	/// Each dictionary maps a modifier to its summed weight. An entry appears only after that
	/// modifier's Apply has run against this stack, and repeated calls add to the weight rather
	/// than replace it.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<Color>, float> SunColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> LightColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> RayColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> SkyColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> CloudColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> FogColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> AmbientColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> LightIntensityModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> ShadowStrengthModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> AmbientMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> ReflectionMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();

	/// <summary>
	/// Returns the sun color at t. For example, entry A at weight 0.25 with red and entry B at
	/// weight 0.75 with blue blend to (0.25, 0, 0.75, 1) before any modifiers are applied.
	/// </summary>
	public Color SunColorEvaluate(float t)
	{
		// Starts from all zero, so an empty stack gives black with zero alpha before modifiers.
		// The base weights are not normalised here, so weights that sum above 1 brighten the
		// result.
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.SunColor.Evaluate(t) * weight;
		}
		// Multiply modifiers start from white, which leaves the color unchanged, while Add
		// modifiers start from zero.
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> sunColorModifier in SunColorModifiers)
		{
			SkyboxModifier<Color> modifier = sunColorModifier.Key;
			float modifierWeight = SunColorModifiers[modifier];
			// Modifiers whose Type is neither Add nor Multiply are skipped. Add weights are used
			// without clamping, so an accumulated weight of 2 adds the value twice.
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				// Color.Lerp clamps its weight to the range 0 to 1, so each step multiplies factor
				// by Lerp(white, value, weight). Because that is a plain product, the order in
				// which the dictionary is enumerated does not change the result. For example,
				// value (0.5, 0.5, 0.5, 1) at weight 0.5 turns white into (0.75, 0.75, 0.75, 1).
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		// The Add offsets are also scaled by the multiply factor. Continuing the example, (0.25,
		// 0, 0.75, 1) times (0.75, 0.75, 0.75, 1) gives (0.1875, 0, 0.5625, 1).
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same blend and modifier formula as SunColorEvaluate, applied to each entry's
	/// LightColor and to LightColorModifiers.
	/// </summary>
	public Color LightColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.LightColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> lightColorModifier in LightColorModifiers)
		{
			SkyboxModifier<Color> modifier = lightColorModifier.Key;
			float modifierWeight = LightColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same formula as SunColorEvaluate, reading RayColor from each entry and the weights
	/// in RayColorModifiers.
	/// </summary>
	public Color RayColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.RayColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> rayColorModifier in RayColorModifiers)
		{
			SkyboxModifier<Color> modifier = rayColorModifier.Key;
			float modifierWeight = RayColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same formula as SunColorEvaluate, reading SkyColor from each entry and the weights
	/// in SkyColorModifiers.
	/// </summary>
	public Color SkyColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.SkyColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> skyColorModifier in SkyColorModifiers)
		{
			SkyboxModifier<Color> modifier = skyColorModifier.Key;
			float modifierWeight = SkyColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same formula as SunColorEvaluate, reading CloudColor from each entry and the
	/// weights in CloudColorModifiers.
	/// </summary>
	public Color CloudColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.CloudColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> cloudColorModifier in CloudColorModifiers)
		{
			SkyboxModifier<Color> modifier = cloudColorModifier.Key;
			float modifierWeight = CloudColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same formula as SunColorEvaluate, reading FogColor from each entry and the weights
	/// in FogColorModifiers.
	/// </summary>
	public Color FogColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.FogColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> fogColorModifier in FogColorModifiers)
		{
			SkyboxModifier<Color> modifier = fogColorModifier.Key;
			float modifierWeight = FogColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// Uses the same formula as SunColorEvaluate, reading AmbientColor from each entry and the
	/// weights in AmbientColorModifiers.
	/// </summary>
	public Color AmbientColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
		{
			TOD_DayParameters parameters = entry.Key;
			float weight = base.Stack[parameters];
			blended += parameters.AmbientColor.Evaluate(t) * weight;
		}
		Color factor = Color.white;
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> ambientColorModifier in AmbientColorModifiers)
		{
			SkyboxModifier<Color> modifier = ambientColorModifier.Key;
			float modifierWeight = AmbientColorModifiers[modifier];
			if (modifier.Type == SkyboxModifierType.Add)
			{
				added += modifier.Value * modifierWeight;
			}
			else if (modifier.Type == SkyboxModifierType.Multiply)
			{
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
			}
		}
		return (blended + added) * factor;
	}

	/// <summary>
	/// A float version of the same formula, using Mathf.Lerp, which also clamps its weight. For
	/// example, base values 1.0 and 2.0 at weight 0.5 each give 1.5. An Add modifier of 0.4 at
	/// weight 0.5 adds 0.2, and a Multiply modifier of 2 at weight 1 gives (1.5 + 0.2) * 2 = 3.4.
	/// </summary>
	public float LightIntensity
	{
		get
		{
			// An empty stack gives 0 here, so the result is then only the Add total times the
			// factor.
			float blended = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
			{
				TOD_DayParameters parameters = entry.Key;
				float weight = base.Stack[parameters];
				blended += parameters.LightIntensity * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> lightIntensityModifier in LightIntensityModifiers)
			{
				SkyboxModifier<float> modifier = lightIntensityModifier.Key;
				float modifierWeight = LightIntensityModifiers[modifier];
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					// A Multiply weight of 0 leaves the factor unchanged, and a weight of 1 or
					// more applies the full value.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// The same float formula, reading ShadowStrength from each entry and the weights in
	/// ShadowStrengthModifiers.
	/// </summary>
	public float ShadowStrength
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
			{
				TOD_DayParameters parameters = entry.Key;
				float weight = base.Stack[parameters];
				blended += parameters.ShadowStrength * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> shadowStrengthModifier in ShadowStrengthModifiers)
			{
				SkyboxModifier<float> modifier = shadowStrengthModifier.Key;
				float modifierWeight = ShadowStrengthModifiers[modifier];
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// The same float formula, reading AmbientMultiplier from each entry and the weights in
	/// AmbientMultiplierModifiers.
	/// </summary>
	public float AmbientMultiplier
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
			{
				TOD_DayParameters parameters = entry.Key;
				float weight = base.Stack[parameters];
				blended += parameters.AmbientMultiplier * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> ambientMultiplierModifier in AmbientMultiplierModifiers)
			{
				SkyboxModifier<float> modifier = ambientMultiplierModifier.Key;
				float modifierWeight = AmbientMultiplierModifiers[modifier];
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// The same float formula, reading ReflectionMultiplier from each entry and the weights in
	/// ReflectionMultiplierModifiers.
	/// </summary>
	public float ReflectionMultiplier
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> entry in base.Stack)
			{
				TOD_DayParameters parameters = entry.Key;
				float weight = base.Stack[parameters];
				blended += parameters.ReflectionMultiplier * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> reflectionMultiplierModifier in ReflectionMultiplierModifiers)
			{
				SkyboxModifier<float> modifier = reflectionMultiplierModifier.Key;
				float modifierWeight = ReflectionMultiplierModifiers[modifier];
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// Resets the base stack first, then empties every modifier dictionary. Without this, Apply
	/// would keep adding to the old weights, so repeated calls would keep raising them.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();
		SunColorModifiers.Clear();
		LightColorModifiers.Clear();
		RayColorModifiers.Clear();
		SkyColorModifiers.Clear();
		CloudColorModifiers.Clear();
		FogColorModifiers.Clear();
		AmbientColorModifiers.Clear();
		LightIntensityModifiers.Clear();
		ShadowStrengthModifiers.Clear();
		AmbientMultiplierModifiers.Clear();
		ReflectionMultiplierModifiers.Clear();
	}
}
