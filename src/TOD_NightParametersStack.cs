/*
 * Blends night sky settings from weighted TOD_NightParameters entries and then applies weighted
 * Add and Multiply modifiers, one table per value. Modifier classes record their weight in the
 * matching dictionary through Apply, summing repeats. Each Evaluate method or getter sums the
 * Stack entries' values times their weights, adds each Add modifier's value times its weight, and
 * scales the total by the combined Multiply factor. The tables and the base stack hold state
 * across calls, so weights keep growing until ClearStack empties them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_NightParametersStack : SkyboxStackBase<TOD_NightParameters>
{
	/// <summary>
	/// Color tables map each modifier instance to its summed weight. Each of the seven color
	/// Evaluate methods reads one of them. A modifier with weight 0 still sits in its table but
	/// changes nothing.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<Color>, float> MoonColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> LightColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> RayColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> SkyColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> CloudColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> FogColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> AmbientColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	/// <summary>
	/// Float tables follow the same rules as the color ones and feed the four float getters.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<float>, float> LightIntensityModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> ShadowStrengthModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> AmbientMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> ReflectionMultiplierModifiers = new Dictionary<SkyboxModifier<float>, float>();

	/// <summary>
	/// Returns the moon color at t. It is the weighted sum of each Stack entry's MoonColor
	/// evaluated at t, plus the weighted Add modifiers, times the Multiply factor. Example per
	/// channel: one entry of 0.5 at weight 1, an Add of 0.1 at weight 2 and a Multiply of 0.5 at
	/// weight 0.5 give (0.5 + 0.2) * 0.75 = 0.525.
	/// </summary>
	public Color MoonColorEvaluate(float t)
	{
		// Starts at all zeros, alpha included, so with an empty Stack the result is only the Add
		// modifiers times the factor. Stack weights are not normalized here, so weights summing
		// above 1 brighten the blend.
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.MoonColor.Evaluate(t) * weight;
		}
		// The factor starts at white so that with no Multiply modifiers the final product leaves
		// the sum unchanged.
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> moonColorModifier in MoonColorModifiers)
		{
			SkyboxModifier<Color> modifier = moonColorModifier.Key;
			float modifierWeight = moonColorModifier.Value;
			// Only Add and Multiply are handled; a modifier of any other type contributes nothing.
			switch (modifier.Type)
			{
			case SkyboxModifierType.Add:
				// Add weights are not clamped, so a weight of 2 doubles the modifier's
				// contribution.
				added += modifier.Value * modifierWeight;
				break;
			case SkyboxModifierType.Multiply:
				// Color.Lerp clamps its weight to 0..1, so each Multiply scales the factor per
				// channel by 1 + w * (value - 1): a value of 0.5 at weight 0.5 gives 0.75. Because
				// these scalings multiply together, dictionary order does not change the result,
				// but a summed weight above 1 acts as 1.
				factor = Color.Lerp(factor, factor * modifier.Value, modifierWeight);
				break;
			}
		}
		// Added colors are scaled by the factor too, so a Multiply also dims or tints Add
		// modifiers.
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same steps as MoonColorEvaluate, reading LightColor and LightColorModifiers.
	/// </summary>
	public Color LightColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.LightColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> lightColorModifier in LightColorModifiers)
		{
			SkyboxModifier<Color> modifier = lightColorModifier.Key;
			float modifierWeight = lightColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same blend for RayColor with RayColorModifiers.
	/// </summary>
	public Color RayColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.RayColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> rayColorModifier in RayColorModifiers)
		{
			SkyboxModifier<Color> modifier = rayColorModifier.Key;
			float modifierWeight = rayColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same blend for SkyColor with SkyColorModifiers.
	/// </summary>
	public Color SkyColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.SkyColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> skyColorModifier in SkyColorModifiers)
		{
			SkyboxModifier<Color> modifier = skyColorModifier.Key;
			float modifierWeight = skyColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same blend for CloudColor with CloudColorModifiers.
	/// </summary>
	public Color CloudColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.CloudColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> cloudColorModifier in CloudColorModifiers)
		{
			SkyboxModifier<Color> modifier = cloudColorModifier.Key;
			float modifierWeight = cloudColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same blend for FogColor with FogColorModifiers.
	/// </summary>
	public Color FogColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.FogColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> fogColorModifier in FogColorModifiers)
		{
			SkyboxModifier<Color> modifier = fogColorModifier.Key;
			float modifierWeight = fogColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Same blend for AmbientColor with AmbientColorModifiers.
	/// </summary>
	public Color AmbientColorEvaluate(float t)
	{
		Color blended = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
		{
			TOD_NightParameters parameters = entry.Key;
			float weight = entry.Value;
			blended += parameters.AmbientColor.Evaluate(t) * weight;
		}
		Color factor = new Color(1f, 1f, 1f, 1f);
		Color added = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> ambientColorModifier in AmbientColorModifiers)
		{
			SkyboxModifier<Color> modifier = ambientColorModifier.Key;
			float modifierWeight = ambientColorModifier.Value;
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
		return (blended + added) * factor;
	}

	/// <summary>
	/// Float version of the same blend: the weighted sum of each Stack entry's LightIntensity, plus
	/// the Add modifiers, times the Multiply factor. With an empty Stack and no modifiers it
	/// returns 0, not the 1 the factor starts at.
	/// </summary>
	public float LightIntensity
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
			{
				TOD_NightParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.LightIntensity * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> lightIntensityModifier in LightIntensityModifiers)
			{
				SkyboxModifier<float> modifier = lightIntensityModifier.Key;
				float modifierWeight = lightIntensityModifier.Value;
				switch (modifier.Type)
				{
				case SkyboxModifierType.Add:
					added += modifier.Value * modifierWeight;
					break;
				case SkyboxModifierType.Multiply:
					// Mathf.Lerp also clamps its weight to 0..1, so the clamping and order rules
					// of the color methods hold here.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
					break;
				}
			}
			// The result is not clamped, so Add modifiers or large Stack weights can take it past
			// the range of the inputs.
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// Same float blend for ShadowStrength with ShadowStrengthModifiers.
	/// </summary>
	public float ShadowStrength
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
			{
				TOD_NightParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.ShadowStrength * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> shadowStrengthModifier in ShadowStrengthModifiers)
			{
				SkyboxModifier<float> modifier = shadowStrengthModifier.Key;
				float modifierWeight = shadowStrengthModifier.Value;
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
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// Same float blend for AmbientMultiplier with AmbientMultiplierModifiers.
	/// </summary>
	public float AmbientMultiplier
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
			{
				TOD_NightParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.AmbientMultiplier * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> ambientMultiplierModifier in AmbientMultiplierModifiers)
			{
				SkyboxModifier<float> modifier = ambientMultiplierModifier.Key;
				float modifierWeight = ambientMultiplierModifier.Value;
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
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// Same float blend for ReflectionMultiplier with ReflectionMultiplierModifiers.
	/// </summary>
	public float ReflectionMultiplier
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> entry in Stack)
			{
				TOD_NightParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.ReflectionMultiplier * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> reflectionMultiplierModifier in ReflectionMultiplierModifiers)
			{
				SkyboxModifier<float> modifier = reflectionMultiplierModifier.Key;
				float modifierWeight = reflectionMultiplierModifier.Value;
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
			return (blended + added) * factor;
		}
	}

	/// <summary>
	/// Empties the base stack and all eleven modifier tables. Apply only ever adds to a weight, so
	/// without this call the weights from earlier passes would keep adding up.
	/// </summary>
	public override void ClearStack()
	{
		// The base stack is cleared first, then each table. None of these steps reads another, so
		// their order does not matter.
		base.ClearStack();
		MoonColorModifiers.Clear();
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
