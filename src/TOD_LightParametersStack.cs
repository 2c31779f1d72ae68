/*
 * Blends light settings from weighted TOD_LightParameters entries and adjusts each result with the
 * Add and Multiply modifiers stored by Apply. Each getter sums value times stack weight, adds Add
 * modifiers' Value times weight, and multiplies by a factor built from Multiply modifiers. The
 * final clamp is what differs between properties.
 */
using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_LightParametersStack : SkyboxStackBase<TOD_LightParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> UpdateIntervalModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MinimumHeightModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float UpdateInterval
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_LightParameters, float> entry in Stack)
			{
				TOD_LightParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.UpdateInterval * weight;
			}

			float factor = 1f;

			float added = 0f;

			// Each Multiply entry scales factor by 1 + w·(Value − 1), with w clamped to 0..1 by
			// Mathf.Lerp. For example, Value 0.5 at weight 1 halves the result.
			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in UpdateIntervalModifiers)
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

			// Clamped only from below, so the interval never comes out negative.
			return Mathf.Clamp((blended + added) * factor, 0f, float.MaxValue);
		}
	}

	public float MinimumHeight
	{
		get
		{
			float blended = 0f;

			foreach (KeyValuePair<TOD_LightParameters, float> entry in Stack)
			{
				TOD_LightParameters parameters = entry.Key;

				float weight = entry.Value;

				blended += parameters.MinimumHeight * weight;
			}

			float factor = 1f;

			float added = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> modifierEntry in MinimumHeightModifiers)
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

			// Clamped to −1..1. For example, a blend of 0.8 plus an Add of 0.5 at weight 1 gives
			// 1.3, which becomes 1.
			return Mathf.Clamp((blended + added) * factor, -1f, 1f);
		}
	}

	public override void ClearStack()
	{
		// Clearing the dictionaries keeps accumulated weights from carrying over into the next
		// round of Apply calls.
		base.ClearStack();

		UpdateIntervalModifiers.Clear();
		MinimumHeightModifiers.Clear();
	}

}
