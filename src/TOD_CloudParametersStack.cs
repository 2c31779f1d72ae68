/*
 * Blends several weighted cloud-parameter sets into one value per cloud setting, then adjusts each
 * value with float modifiers. The modifier classes write into the eight per-setting tables through
 * Apply, and each property getter recomputes its value from the base Stack and its own table on
 * every read. Nothing is cached, so a read reflects whatever weights have been applied since the
 * last ClearStack. ClearStack must run between frames or passes, or modifier weights keep growing.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute(Exclude = true)]
public class TOD_CloudParametersStack : SkyboxStackBase<TOD_CloudParameters>
{
	/// <summary>
	/// Each table maps a modifier instance to its accumulated weight for one setting; the
	/// dictionaries are readonly, so they are emptied by ClearStack rather than replaced.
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
			// Weighted sum of every stacked parameter set; it is not divided by the total weight,
			// so weights summing below 1 shrink the result, and an empty Stack gives 0.
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Size * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> sizeModifier in SizeModifiers)
			{
				SkyboxModifier<float> modifier = sizeModifier.Key;
				float modifierWeight = sizeModifier.Value;
				// A modifier whose Type is neither Add nor Multiply contributes nothing.
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					// Lerp(f, f*v, w) equals f*(1 + w*(v-1)), so multiply modifiers compound and
					// their order does not matter; Mathf.Lerp clamps w to 0..1, so larger weights
					// act as 1 and negative ones as 0.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			// Additions are applied before the product. Example for Opacity: sets at 0.8 and 0.4
			// with weight 0.5 each give 0.6; an Add of 0.2 at weight 0.5 gives 0.7; a Multiply of
			// 0.5 at weight 0.5 gives factor 0.75; result 0.525. Size is held at 1 or above.
			return Mathf.Clamp((blended + added) * factor, 1f, float.MaxValue);
		}
	}

	/// <summary>
	/// Same blend as Size, clamped to 0..1.
	/// </summary>
	public float Opacity
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Opacity * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> opacityModifier in OpacityModifiers)
			{
				SkyboxModifier<float> modifier = opacityModifier.Key;
				float modifierWeight = opacityModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	/// <summary>
	/// Same blend as Size, clamped to 0..1.
	/// </summary>
	public float Coverage
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Coverage * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> coverageModifier in CoverageModifiers)
			{
				SkyboxModifier<float> modifier = coverageModifier.Key;
				float modifierWeight = coverageModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	/// <summary>
	/// Same blend as Size, clamped to 0..1.
	/// </summary>
	public float Sharpness
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Sharpness * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> sharpnessModifier in SharpnessModifiers)
			{
				SkyboxModifier<float> modifier = sharpnessModifier.Key;
				float modifierWeight = sharpnessModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	/// <summary>
	/// Same blend as Size, clamped to 0..1.
	/// </summary>
	public float Attenuation
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Attenuation * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> attenuationModifier in AttenuationModifiers)
			{
				SkyboxModifier<float> modifier = attenuationModifier.Key;
				float modifierWeight = attenuationModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	/// <summary>
	/// Same blend as Size, clamped to 0..1.
	/// </summary>
	public float Saturation
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Saturation * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> saturationModifier in SaturationModifiers)
			{
				SkyboxModifier<float> modifier = saturationModifier.Key;
				float modifierWeight = saturationModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	/// <summary>
	/// Same blend as Size, but only negatives are clamped, to 0; there is no upper limit.
	/// </summary>
	public float Scattering
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Scattering * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> scatteringModifier in ScatteringModifiers)
			{
				SkyboxModifier<float> modifier = scatteringModifier.Key;
				float modifierWeight = scatteringModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Same blend as Size, but only negatives are clamped, to 0; there is no upper limit.
	/// </summary>
	public float Brightness
	{
		get
		{
			float blended = 0f;
			foreach (KeyValuePair<TOD_CloudParameters, float> entry in Stack)
			{
				TOD_CloudParameters parameters = entry.Key;
				float weight = entry.Value;
				blended += parameters.Brightness * weight;
			}
			float factor = 1f;
			float added = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> brightnessModifier in BrightnessModifiers)
			{
				SkyboxModifier<float> modifier = brightnessModifier.Key;
				float modifierWeight = brightnessModifier.Value;
				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}
			}
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Besides the base stack, all eight modifier tables are emptied so that weights added by Apply
	/// start again from zero.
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
