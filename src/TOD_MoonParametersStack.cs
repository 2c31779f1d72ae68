/*
 * Blends moon settings from weighted TOD_MoonParameters entries and adjusts each result with the
 * modifiers that Apply has stored in the matching dictionary. Every getter follows the same steps:
 * sum each parameter's value times its stack weight, add each Add modifier's Value times its
 * weight, then multiply the total by a factor built from the Multiply modifiers. Every result is
 * clamped from below at 0, with no upper limit. ClearStack resets the base stack and all five
 * dictionaries, so a fresh set of Apply calls starts from zero weight.
 */
using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_MoonParametersStack : SkyboxStackBase<TOD_MoonParameters>
{
	/// <summary>
	/// Keys are modifier objects, and values are the weights summed over their Apply calls.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<float>, float> MeshSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MeshBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MeshContrastModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> HaloSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> HaloBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float MeshSize
	{
		get
		{
			float blended = 0f;

			// The blend is a weighted sum. For example, two entries with MeshSize 1 and 3 at
			// weights 0.5 each give 2. An empty Stack gives 0.
			foreach (KeyValuePair<TOD_MoonParameters, float> entry in Stack)
			{
				TOD_MoonParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.MeshSize * weight;
			}

			float factor = 1f;

			float added = 0f;

			// Entries whose Type is neither Add nor Multiply are skipped.
			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in MeshSizeModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					// Mathf.Lerp clamps the weight to 0..1, so each Multiply modifier scales
					// factor by 1 + w·(Value − 1). For example, Value 3 at weight 0.5 gives 2.
					// Since the steps multiply, enumeration order does not matter.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// The factor scales the Add contributions as well: a blend of 2, an Add of 1 at weight
			// 1 and a Multiply of 2 at weight 1 give 6. A negative total is raised to 0.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float MeshBrightness
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> entry in Stack)
			{
				TOD_MoonParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.MeshBrightness * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in MeshBrightnessModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// Same blend, modifier and clamp rules as MeshSize, applied to MeshBrightness and its
			// own dictionary.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float MeshContrast
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> entry in Stack)
			{
				TOD_MoonParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.MeshContrast * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in MeshContrastModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// Only the lower bound is clamped. For example, an Add of −5 at weight 1 on a blend of
			// 2 yields 0, not −3.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float HaloSize
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> entry in Stack)
			{
				TOD_MoonParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.HaloSize * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in HaloSizeModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// A Multiply modifier with Value 0 at weight 1 forces the halo size to 0, whatever Add
			// modifiers contribute.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float HaloBrightness
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> entry in Stack)
			{
				TOD_MoonParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.HaloBrightness * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in HaloBrightnessModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// Clamped at 0 from below, like the other moon values.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public override void ClearStack()
	{
		// The base stack is cleared before the dictionaries. Skipping the dictionary clears would
		// make later Apply calls add onto stale weights.
		base.ClearStack();

		MeshSizeModifiers.Clear();
		MeshBrightnessModifiers.Clear();
		MeshContrastModifiers.Clear();
		HaloSizeModifiers.Clear();
		HaloBrightnessModifiers.Clear();
	}

}
