/*
 * Blends fog settings from weighted TOD_FogParameters entries and then adjusts each result with
 * the modifiers registered through Apply. Every getter first sums each parameter's value times its
 * stack weight. It then folds in the modifiers from that property's dictionary: Add modifiers
 * contribute Value times weight, and Multiply modifiers scale a factor that also scales the added
 * amount. Only HeightBias is clamped, to 0..1. ClearStack empties the modifier dictionaries along
 * with the base stack.
 */
using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_FogParametersStack : SkyboxStackBase<TOD_FogParameters>
{
	/// <summary>
	/// Each dictionary maps a modifier object to the weight it has accumulated through the matching
	/// modifier class's Apply.
	/// </summary>
	public readonly Dictionary<SkyboxModifier<float>, float> HeightBiasModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> StartFogDistanceModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> EndFogDistanceModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> SkyboxFogModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float HeightBias
	{
		get
		{
			float blended = 0f;

			// With an empty Stack the blend stays 0, so the result comes only from Add modifiers.
			foreach (KeyValuePair<TOD_FogParameters, float> entry in Stack)
			{
				TOD_FogParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.HeightBias * weight;
			}

			float factor = 1f;

			float added = 0f;

			// A modifier whose Type is neither Add nor Multiply contributes nothing.
			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in HeightBiasModifiers)
			{
				SkyboxModifier<float> modifier = modifierEntry.Key;

				float modifierWeight = modifierEntry.Value;

				if (modifier.Type == SkyboxModifierType.Add)
				{
					added += modifier.Value * modifierWeight;
				}
				else if (modifier.Type == SkyboxModifierType.Multiply)
				{
					// Mathf.Lerp clamps its weight to 0..1, so each Multiply modifier scales
					// factor by 1 + w·(Value − 1). For example, Value 2 at weight 0.5 gives 1.5.
					// Because this is a plain product, the order in which the dictionary is
					// enumerated does not change the result.
					factor = Mathf.Lerp(factor, factor * modifier.Value, modifierWeight);
				}

			}

			// Added amounts are multiplied too: a blend of 0.4, an Add of 0.2 at weight 1 and a
			// Multiply of 0.5 at weight 1 give (0.4 + 0.2) × 0.5 = 0.3.
			return Mathf.Clamp((blended + added) * factor, 0f, 1f);
		}
	}

	public float StartFogDistance
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> entry in Stack)
			{
				TOD_FogParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.StartFogDistance * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in StartFogDistanceModifiers)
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

			// Unlike HeightBias, this result is not clamped, so Add modifiers or a Value below
			// zero can make it negative.
			return (blended + added) * factor;
		}
	}

	public float EndFogDistance
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> entry in Stack)
			{
				TOD_FogParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.EndFogDistance * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in EndFogDistanceModifiers)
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

			// Also unclamped, and nothing here keeps the end distance above StartFogDistance.
			return (blended + added) * factor;
		}
	}

	public float SkyboxFog
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> entry in Stack)
			{
				TOD_FogParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.SkyboxFog * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in SkyboxFogModifiers)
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

			// Unclamped, with the same blend and modifier rules as the other getters.
			return (blended + added) * factor;
		}
	}

	public override void ClearStack()
	{
		// The dictionaries must be emptied as well, or the next Apply calls would add onto the
		// weights left from before.
		base.ClearStack();

		HeightBiasModifiers.Clear();
		StartFogDistanceModifiers.Clear();
		EndFogDistanceModifiers.Clear();
		SkyboxFogModifiers.Clear();
	}

}
