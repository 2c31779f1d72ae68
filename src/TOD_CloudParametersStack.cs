using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute(Exclude = true)]
public class TOD_CloudParametersStack : SkyboxStackBase<TOD_CloudParameters>
{
	/// <summary>
	/// Each modifier maps to the total weight it was applied with during the current blend; entries
	/// persist until ClearStack.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<float>, float> SizeModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> OpacityModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> CoverageModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> SharpnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> AttenuationModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> SaturationModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> ScatteringModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> BrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float Size
	{
		get
		{
			// The weights are not normalized, so an empty Stack gives 0 and weights summing to 2
			// double the blended value.
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Size * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> sizeModifier in SizeModifiers)
			{
				SkyboxModifier<float> key2 = sizeModifier.Key;
				float value2 = sizeModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					// Add terms scale by weight: a +0.2 modifier at weight 0.5 adds 0.1.
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					// Weight lerps the factor toward full scaling: a factor of 1 with a x0.5
					// modifier at weight 0.5 becomes 0.75. A weight above 1 extrapolates past the
					// modifier value.
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			// Add is applied before Multiply, so the factor also scales added amounts: (2 + 1) *
			// 0.5 = 1.5. Size never falls below 1 even when Stack is empty.
			return Mathf.Clamp((num + num3) * num2, 1f, float.MaxValue);
		}
	}

	public float Opacity
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Opacity * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> opacityModifier in OpacityModifiers)
			{
				SkyboxModifier<float> key2 = opacityModifier.Key;
				float value2 = opacityModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			// Opacity, Coverage, Sharpness, Attenuation and Saturation are clamped to 0..1, so any
			// excess beyond that range from summed weights is lost.
			return Mathf.Clamp((num + num3) * num2, 0f, 1f);
		}
	}

	public float Coverage
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Coverage * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> coverageModifier in CoverageModifiers)
			{
				SkyboxModifier<float> key2 = coverageModifier.Key;
				float value2 = coverageModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return Mathf.Clamp((num + num3) * num2, 0f, 1f);
		}
	}

	public float Sharpness
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Sharpness * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> sharpnessModifier in SharpnessModifiers)
			{
				SkyboxModifier<float> key2 = sharpnessModifier.Key;
				float value2 = sharpnessModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return Mathf.Clamp((num + num3) * num2, 0f, 1f);
		}
	}

	public float Attenuation
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Attenuation * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> attenuationModifier in AttenuationModifiers)
			{
				SkyboxModifier<float> key2 = attenuationModifier.Key;
				float value2 = attenuationModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return Mathf.Clamp((num + num3) * num2, 0f, 1f);
		}
	}

	public float Saturation
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Saturation * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> saturationModifier in SaturationModifiers)
			{
				SkyboxModifier<float> key2 = saturationModifier.Key;
				float value2 = saturationModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return Mathf.Clamp((num + num3) * num2, 0f, 1f);
		}
	}

	public float Scattering
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Scattering * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> scatteringModifier in ScatteringModifiers)
			{
				SkyboxModifier<float> key2 = scatteringModifier.Key;
				float value2 = scatteringModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			// Scattering and Brightness have only a lower bound of 0.
			return Mathf.Clamp((num + num3) * num2, 0f, float.MaxValue);
		}
	}

	public float Brightness
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> item in Stack)
			{
				TOD_CloudParameters key = item.Key;
				float value = item.Value;
				num += key.Brightness * value;
			}
			float num2 = 1f;
			float num3 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> brightnessModifier in BrightnessModifiers)
			{
				SkyboxModifier<float> key2 = brightnessModifier.Key;
				float value2 = brightnessModifier.Value;
				if (key2.Type == SkyboxModifierType.Add)
				{
					num3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					num2 = Mathf.Lerp(num2, num2 * key2.Value, value2);
				}
			}
			return Mathf.Clamp((num + num3) * num2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Modifier entries are removed together with the base stack, so accumulated weights from a
	/// previous blend never leak into the next one.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();
		SizeModifiers.Clear();
		OpacityModifiers.Clear();
		CoverageModifiers.Clear();
		SharpnessModifiers.Clear();
		AttenuationModifiers.Clear();
		SaturationModifiers.Clear();
		ScatteringModifiers.Clear();
		BrightnessModifiers.Clear();
	}
}
