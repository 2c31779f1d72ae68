using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_SunParametersStack : SkyboxStackBase<TOD_SunParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> MeshSizeModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> MeshBrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> MeshContrastModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float MeshSize
	{
		get
		{
			float num = 0f;
			// Weights are not normalised, so the blend only averages when the base stack's weights
			// sum to 1.
			foreach (KeyValuePair<TOD_SunParameters, float> item in base.Stack)
			{
				TOD_SunParameters key = item.Key;
				float num2 = base.Stack[item.Key];
				num += key.MeshSize * num2;
			}
			float num3 = 1f;
			float num4 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshSizeModifier in MeshSizeModifiers)
			{
				SkyboxModifier<float> key2 = meshSizeModifier.Key;
				float value = meshSizeModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num4 += key2.Value * value;
					break;
				case SkyboxModifierType.Multiply:
					// Lerping from the running factor makes Multiply modifiers compound: two at
					// Value 0.5, weight 1, give 0.25.
					num3 = Mathf.Lerp(num3, num3 * key2.Value, value);
					break;
				}
			}
			// Result is (blend + adds) * factor, floored at 0; every sun property follows this
			// same order.
			return Mathf.Clamp((num + num4) * num3, 0f, float.MaxValue);
		}
	}

	public float MeshBrightness
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_SunParameters, float> item in base.Stack)
			{
				TOD_SunParameters key = item.Key;
				float num2 = base.Stack[item.Key];
				num += key.MeshBrightness * num2;
			}
			float num3 = 1f;
			float num4 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshBrightnessModifier in MeshBrightnessModifiers)
			{
				SkyboxModifier<float> key2 = meshBrightnessModifier.Key;
				float value = meshBrightnessModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num4 += key2.Value * value;
					break;
				case SkyboxModifierType.Multiply:
					num3 = Mathf.Lerp(num3, num3 * key2.Value, value);
					break;
				}
			}
			return Mathf.Clamp((num + num4) * num3, 0f, float.MaxValue);
		}
	}

	public float MeshContrast
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_SunParameters, float> item in base.Stack)
			{
				TOD_SunParameters key = item.Key;
				float num2 = base.Stack[item.Key];
				num += key.MeshContrast * num2;
			}
			float num3 = 1f;
			float num4 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> meshContrastModifier in MeshContrastModifiers)
			{
				SkyboxModifier<float> key2 = meshContrastModifier.Key;
				float value = meshContrastModifier.Value;
				switch (key2.Type)
				{
				case SkyboxModifierType.Add:
					num4 += key2.Value * value;
					break;
				case SkyboxModifierType.Multiply:
					num3 = Mathf.Lerp(num3, num3 * key2.Value, value);
					break;
				}
			}
			return Mathf.Clamp((num + num4) * num3, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Clears all three modifier tables alongside the base stack so summed weights reset each
	/// rebuild.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();
		MeshSizeModifiers.Clear();
		MeshBrightnessModifiers.Clear();
		MeshContrastModifiers.Clear();
	}
}
