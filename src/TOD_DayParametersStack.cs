using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blends weighted day parameter sets, then layers per-channel modifiers on top. Every evaluator
/// computes (weighted sum of sets + weighted additive offsets) * multiply factor.
/// </summary>
[SDKScript(Exclude = true)]
public class TOD_DayParametersStack : SkyboxStackBase<TOD_DayParameters>
{
	/// <summary>
	/// Each map holds a modifier and the weight it has gathered through Apply. Entries stay until
	/// ClearStack, so repeated Apply calls keep adding to the weight.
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
	/// Sums the sun colour gradients at t, weighted by stack weight. Weights are not normalised, so
	/// sets weighted 0.5 and 0.7 give 1.2 times a colour.
	/// </summary>
	public Color SunColorEvaluate(float t)
	{
		// Starting from clear means an empty stack yields black with zero alpha before any
		// modifiers are applied.
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.SunColor.Evaluate(t) * value;
		}
		// The multiply factor starts at white (identity), and additive offsets start at zero, so
		// an empty modifier map leaves the blend unchanged.
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> sunColorModifier in SunColorModifiers)
		{
			SkyboxModifier<Color> key2 = sunColorModifier.Key;
			float value2 = SunColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				// Each multiply modifier moves the factor toward factor * Value by its weight.
				// With Value 0.5 and weight 0.5 the factor becomes 0.75. Weight 0 has no effect,
				// and weights above 1 overshoot.
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		// Additive offsets are added before the factor is applied, so multiply modifiers also
		// scale them. Base 0.4 plus offset 0.2, times 0.5, gives 0.3.
		return (color + color2) * white;
	}

	public Color LightColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.LightColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> lightColorModifier in LightColorModifiers)
		{
			SkyboxModifier<Color> key2 = lightColorModifier.Key;
			float value2 = LightColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	public Color RayColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.RayColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> rayColorModifier in RayColorModifiers)
		{
			SkyboxModifier<Color> key2 = rayColorModifier.Key;
			float value2 = RayColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	public Color SkyColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.SkyColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> skyColorModifier in SkyColorModifiers)
		{
			SkyboxModifier<Color> key2 = skyColorModifier.Key;
			float value2 = SkyColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	public Color CloudColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.CloudColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> cloudColorModifier in CloudColorModifiers)
		{
			SkyboxModifier<Color> key2 = cloudColorModifier.Key;
			float value2 = CloudColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	public Color FogColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.FogColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> fogColorModifier in FogColorModifiers)
		{
			SkyboxModifier<Color> key2 = fogColorModifier.Key;
			float value2 = FogColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	public Color AmbientColorEvaluate(float t)
	{
		Color color = Color.clear;
		foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
		{
			TOD_DayParameters key = item.Key;
			float value = base.Stack[key];
			color += key.AmbientColor.Evaluate(t) * value;
		}
		Color white = Color.white;
		Color color2 = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> ambientColorModifier in AmbientColorModifiers)
		{
			SkyboxModifier<Color> key2 = ambientColorModifier.Key;
			float value2 = AmbientColorModifiers[key2];
			if (key2.Type == SkyboxModifierType.Add)
			{
				color2 += key2.Value * value2;
			}
			else if (key2.Type == SkyboxModifierType.Multiply)
			{
				white = Color.Lerp(white, white * key2.Value, value2);
			}
		}
		return (color + color2) * white;
	}

	/// <summary>
	/// Scalar counterpart of the colour evaluators: a weighted sum of each set's value, plus
	/// additive offsets, times the multiply factor. An empty stack and no modifiers give 0.
	/// </summary>
	public float LightIntensity
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
			{
				TOD_DayParameters key = item.Key;
				float value = base.Stack[key];
				num += key.LightIntensity * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> lightIntensityModifier in LightIntensityModifiers)
			{
				SkyboxModifier<float> key2 = lightIntensityModifier.Key;
				float value2 = LightIntensityModifiers[key2];
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					// Multiply modifiers stack as chained lerps, so the order of the dictionary
					// enumeration affects the factor only through compounding. Value 2 with weight
					// 1 doubles the result.
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return (num + num3) * num2;
		}
	}

	public float ShadowStrength
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
			{
				TOD_DayParameters key = item.Key;
				float value = base.Stack[key];
				num += key.ShadowStrength * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> shadowStrengthModifier in ShadowStrengthModifiers)
			{
				SkyboxModifier<float> key2 = shadowStrengthModifier.Key;
				float value2 = ShadowStrengthModifiers[key2];
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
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
			foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
			{
				TOD_DayParameters key = item.Key;
				float value = base.Stack[key];
				num += key.AmbientMultiplier * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> ambientMultiplierModifier in AmbientMultiplierModifiers)
			{
				SkyboxModifier<float> key2 = ambientMultiplierModifier.Key;
				float value2 = AmbientMultiplierModifiers[key2];
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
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
			foreach (KeyValuePair<TOD_DayParameters, float> item in base.Stack)
			{
				TOD_DayParameters key = item.Key;
				float value = base.Stack[key];
				num += key.ReflectionMultiplier * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> reflectionMultiplierModifier in ReflectionMultiplierModifiers)
			{
				SkyboxModifier<float> key2 = reflectionMultiplierModifier.Key;
				float value2 = ReflectionMultiplierModifiers[key2];
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return (num + num3) * num2;
		}
	}

	/// <summary>
	/// Clears the base stack and every modifier map, so any leftover modifier weight cannot carry
	/// into the next accumulation.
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
