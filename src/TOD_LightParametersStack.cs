using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_LightParametersStack : SkyboxStackBase<TOD_LightParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> UpdateIntervalModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MinimumHeightModifiers = new Dictionary<SkyboxModifier<float>, float>();

	/// <summary>
	/// Weighted blend of the stacked UpdateInterval values. Override modifiers are added, then the
	/// compounded multiply factor is applied.
	/// </summary>
	public float UpdateInterval
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_LightParameters, float> current in Stack)
			{
				TOD_LightParameters key = current.Key;

				float value = current.Value;

				result += key.UpdateInterval * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in UpdateIntervalModifiers)
			{
				SkyboxModifier<float> key2 = current2.Key;

				float value2 = current2.Value;

				if (key2.Type == SkyboxModifierType.Add)
				{
					result3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					result2 = Mathf.Lerp(result2, result2 * key2.Value, value2);
				}

			}

			// Clamped to zero or above with no upper bound. An empty stack with no modifiers gives
			// 0.
			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Uses the same blend as UpdateInterval: weighted base plus overrides, then times the multiply
	/// factor.
	/// </summary>
	public float MinimumHeight
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_LightParameters, float> current in Stack)
			{
				TOD_LightParameters key = current.Key;

				float value = current.Value;

				result += key.MinimumHeight * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in MinimumHeightModifiers)
			{
				SkyboxModifier<float> key2 = current2.Key;

				float value2 = current2.Value;

				if (key2.Type == SkyboxModifierType.Add)
				{
					result3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					result2 = Mathf.Lerp(result2, result2 * key2.Value, value2);
				}

			}

			// Clamped to -1..1. Example: base 0.8 plus override 0.4 is 1.2, times factor 1, which
			// gives 1.
			return Mathf.Clamp((result + result3) * result2, -1f, 1f);
		}
	}

	/// <summary>
	/// Both modifier tables are cleared with the base stack so that weights do not carry over into
	/// the next pass.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();

		UpdateIntervalModifiers.Clear();
		MinimumHeightModifiers.Clear();
	}

}
