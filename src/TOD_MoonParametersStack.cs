using System.Collections.Generic;

using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_MoonParametersStack : SkyboxStackBase<TOD_MoonParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> MeshSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MeshBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> MeshContrastModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> HaloSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();
	public readonly Dictionary<SkyboxModifier<float>, float> HaloBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	/// <summary>
	/// Each moon property is the stacked values summed by weight, plus override value times weight,
	/// then multiplied by the compounded multiply factor.
	/// </summary>
	public float MeshSize
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> current in Stack)
			{
				TOD_MoonParameters key = current.Key;

				float value = current.Value;

				result += key.MeshSize * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in MeshSizeModifiers)
			{
				SkyboxModifier<float> key2 = current2.Key;

				float value2 = current2.Value;

				if (key2.Type == SkyboxModifierType.Add)
				{
					result3 += key2.Value * value2;
				}
				else if (key2.Type == SkyboxModifierType.Multiply)
				{
					// The weight is clamped to 0..1 by Mathf.Lerp, so it fades each multiplier in.
					// Example: factor 1, value 2, weight 0.5 gives 1.5. A second modifier with
					// value 2 at weight 1 then gives 3.
					result2 = Mathf.Lerp(result2, result2 * key2.Value, value2);
				}

			}

			// Only negative results are clipped, to 0. There is no upper bound.
			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// The blend rule and zero floor are the same as MeshSize. Example: base 1, override 0, factor
	/// 0.5 gives 0.5.
	/// </summary>
	public float MeshBrightness
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> current in Stack)
			{
				TOD_MoonParameters key = current.Key;

				float value = current.Value;

				result += key.MeshBrightness * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in MeshBrightnessModifiers)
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

			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// The blend rule and zero floor are the same as MeshSize.
	/// </summary>
	public float MeshContrast
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> current in Stack)
			{
				TOD_MoonParameters key = current.Key;

				float value = current.Value;

				result += key.MeshContrast * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in MeshContrastModifiers)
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

			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// The blend rule and zero floor are the same as MeshSize.
	/// </summary>
	public float HaloSize
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> current in Stack)
			{
				TOD_MoonParameters key = current.Key;

				float value = current.Value;

				result += key.HaloSize * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in HaloSizeModifiers)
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

			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// The blend rule and zero floor are the same as MeshSize. An empty stack with no modifiers
	/// gives 0.
	/// </summary>
	public float HaloBrightness
	{
		get
		{
			float result = 0f;

			foreach (KeyValuePair<TOD_MoonParameters, float> current in Stack)
			{
				TOD_MoonParameters key = current.Key;

				float value = current.Value;

				result += key.HaloBrightness * value;
			}

			float result2 = 1f;

			float result3 = 0f;

			foreach (KeyValuePair<SkyboxModifier<float>, float> current2 in HaloBrightnessModifiers)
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

			return Mathf.Clamp((result + result3) * result2, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// All five modifier tables must be emptied along with the base stack, or weights would keep
	/// accumulating from pass to pass.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();

		MeshSizeModifiers.Clear();
		MeshBrightnessModifiers.Clear();
		MeshContrastModifiers.Clear();
		HaloSizeModifiers.Clear();
		HaloBrightnessModifiers.Clear();
	}

}
