using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_FogParametersStack : SkyboxStackBase<TOD_FogParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> HeightBiasModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> StartFogDistanceModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> EndFogDistanceModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> SkyboxFogModifiers = new Dictionary<SkyboxModifier<float>, float>();

	/// <summary>
	/// Sum of each stacked parameter set's HeightBias times its weight. An empty stack gives 0
	/// before modifiers. Stack weights are not normalised here, so weights summing to more than 1
	/// scale the value up.
	/// </summary>
	public float HeightBias
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> current in Stack)
			{
				TOD_FogParameters key = current.Key;

				float value = current.Value;

				result += key.HeightBias * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			// Override modifiers add their value times weight on top of the blended base. Multiply
			// modifiers compound into one factor that is applied last.
			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in HeightBiasModifiers)
			{
				SkyboxModifier<float> key2 = current2.Key;

				float value2 = current2.Value;

				if (key2.Type == SkyboxModifierType.Add)
				{
					result3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					// The weight fades the factor from unchanged toward full multiply. Mathf.Lerp
					// clamps its t to 0..1, so a weight above 1 acts like 1. Example: factor 1,
					// modifier value 0.5, weight 0.5 gives 0.75.
					result2 = Mathf.Lerp(result2, result2 * key2.Value, value2);
				}

			}

			// Overrides are added before the factor is applied, so multipliers scale them too.
			// Example: base 0.4 plus override 0.2, times 0.75, gives 0.45, which is then clamped
			// to 0..1.
			return Mathf.Clamp((result + result3) * result2, 0f, 1f);
		}
	}

	public float StartFogDistance
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> current in Stack)
			{
				TOD_FogParameters key = current.Key;

				float value = current.Value;

				result += key.StartFogDistance * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in StartFogDistanceModifiers)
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

			// Unlike HeightBias, this value has no clamp, so a negative override or multiplier
			// passes straight through.
			return (result + result3) * result2;
		}
	}

	public float EndFogDistance
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> current in Stack)
			{
				TOD_FogParameters key = current.Key;

				float value = current.Value;

				result += key.EndFogDistance * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in EndFogDistanceModifiers)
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

			return (result + result3) * result2;
		}
	}

	public float SkyboxFog
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_FogParameters, float> current in Stack)
			{
				TOD_FogParameters key = current.Key;

				float value = current.Value;

				result += key.SkyboxFog * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in SkyboxFogModifiers)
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

			return (result + result3) * result2;
		}
	}

	/// <summary>
	/// Modifier weights build up across Apply calls, so they must be cleared along with the base
	/// stack. If they were not, the next pass would add onto stale weights.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();

		HeightBiasModifiers.Clear();
		StartFogDistanceModifiers.Clear();
		EndFogDistanceModifiers.Clear();
		SkyboxFogModifiers.Clear();
	}

}
