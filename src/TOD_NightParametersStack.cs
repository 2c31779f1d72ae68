using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each value is the weighted sum of the presets in Stack, then the Add modifiers are added and the
/// result is scaled by the combined Multiply factor.
/// </summary>
[SDKScript(Exclude = true)]
public class TOD_NightParametersStack : SkyboxStackBase<TOD_NightParameters>
{
	/// <summary>
	/// Keys are modifier instances and values their summed weights; the Apply methods fill these
	/// maps and ClearStack empties them.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<Color>, float> MoonColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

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

	public Color MoonColorEvaluate(float t)
	{
		// Starts from zero, so an empty Stack gives black with zero alpha before modifiers, and
		// preset weights are not normalised.
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.MoonColor.Evaluate(t) * value;
		}
		// The multiplier starts at white, so a Multiply modifier with weight 0 leaves the colour
		// unchanged.
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> moonColorModifier in MoonColorModifiers)
		{
			SkyboxModifier<Color> key2 = moonColorModifier.Key;
			float value2 = moonColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				// Each Multiply step blends toward the scaled value by its weight. With weight 0.5
				// and value 0.5 the factor goes 1 to 0.75. A second such step gives 0.5625, so the
				// order of Multiply modifiers affects the result only through this compounding.
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		// Add offsets are applied before scaling, so Multiply modifiers also scale them. With a
		// blend of 0.2, an add of 0.1 and a factor of 0.5 the result is 0.15.
		return (color + color3) * color2;
	}

	public Color LightColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.LightColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> lightColorModifier in LightColorModifiers)
		{
			SkyboxModifier<Color> key2 = lightColorModifier.Key;
			float value2 = lightColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public Color RayColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.RayColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> rayColorModifier in RayColorModifiers)
		{
			SkyboxModifier<Color> key2 = rayColorModifier.Key;
			float value2 = rayColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public Color SkyColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.SkyColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> skyColorModifier in SkyColorModifiers)
		{
			SkyboxModifier<Color> key2 = skyColorModifier.Key;
			float value2 = skyColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public Color CloudColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.CloudColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> cloudColorModifier in CloudColorModifiers)
		{
			SkyboxModifier<Color> key2 = cloudColorModifier.Key;
			float value2 = cloudColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public Color FogColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.FogColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> fogColorModifier in FogColorModifiers)
		{
			SkyboxModifier<Color> key2 = fogColorModifier.Key;
			float value2 = fogColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public Color AmbientColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
		{
			TOD_NightParameters key = item2.Key;
			float value = item2.Value;
			color += key.AmbientColor.Evaluate(t) * value;
		}
		Color color2 = new Color(1f, 1f, 1f, 1f);
		Color color3 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> ambientColorModifier in AmbientColorModifiers)
		{
			SkyboxModifier<Color> key2 = ambientColorModifier.Key;
			float value2 = ambientColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				color3 += key2.Value * value2;
				break;
			case SkyboxModifierType.Multiply:
				color2 = Color.Lerp(color2, color2 * key2.Value, value2);
				break;
			}
		}
		return (color + color3) * color2;
	}

	public float LightIntensity
	{
		get
		{
			// An empty Stack gives 0 before modifiers, and with only Multiply modifiers the result
			// stays 0.
			float num = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
			{
				TOD_NightParameters key = item2.Key;
				float value = item2.Value;
				num += key.LightIntensity * value;
			}
			// The factor starts at 1, so Multiply modifiers with weight 0 have no effect.
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> lightIntensityModifier in LightIntensityModifiers)
			{
				SkyboxModifier<float> key2 = lightIntensityModifier.Key;
				float value2 = lightIntensityModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num3 += key2.Value * value2;
					break;
				case SkyboxModifierType.Multiply:
					// Weights above 1 extrapolate, because Mathf.Lerp clamps its t to 0..1. So
					// weight 2 with value 0.5 still only halves the factor.
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
					break;
				}
			}
			// The result is not clamped. Adds or weights summing above 1 can push the result past
			// the preset range.
			return (num + num3) * num2;
		}
	}

	public float ShadowStrength
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
			{
				TOD_NightParameters key = item2.Key;
				float value = item2.Value;
				num += key.ShadowStrength * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> shadowStrengthModifier in ShadowStrengthModifiers)
			{
				SkyboxModifier<float> key2 = shadowStrengthModifier.Key;
				float value2 = shadowStrengthModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num3 += key2.Value * value2;
					break;
				case SkyboxModifierType.Multiply:
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
					break;
				}
			}
			return (num + num3) * num2;
		}
	}

	public float AmbientMultiplier
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
			{
				TOD_NightParameters key = item2.Key;
				float value = item2.Value;
				num += key.AmbientMultiplier * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> ambientMultiplierModifier in AmbientMultiplierModifiers)
			{
				SkyboxModifier<float> key2 = ambientMultiplierModifier.Key;
				float value2 = ambientMultiplierModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num3 += key2.Value * value2;
					break;
				case SkyboxModifierType.Multiply:
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
					break;
				}
			}
			return (num + num3) * num2;
		}
	}

	public float ReflectionMultiplier
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_NightParameters, float> item2 in Stack)
			{
				TOD_NightParameters key = item2.Key;
				float value = item2.Value;
				num += key.ReflectionMultiplier * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> reflectionMultiplierModifier in ReflectionMultiplierModifiers)
			{
				SkyboxModifier<float> key2 = reflectionMultiplierModifier.Key;
				float value2 = reflectionMultiplierModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num3 += key2.Value * value2;
					break;
				case SkyboxModifierType.Multiply:
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
					break;
				}
			}
			return (num + num3) * num2;
		}
	}

	/// <summary>
	/// The base stack and every modifier map are cleared together, so no modifier weight carries
	/// over into the next accumulation.
	/// </summary>
	public override void ClearStack()
	{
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
