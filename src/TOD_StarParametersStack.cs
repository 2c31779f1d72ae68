using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_StarParametersStack : SkyboxStackBase<TOD_StarParameters>
{
	public readonly Dictionary<SkyboxModifier<float>, float> SizeModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public readonly Dictionary<SkyboxModifier<float>, float> BrightnessModifiers = new Dictionary<SkyboxModifier<float>, float>();

	public float Size
	{
		get
		{
			float num = 0f;
			// Weights are used as given, not normalised: two entries at weight 1 with Size 2 and 4
			// blend to 6, not 3.
			foreach (KeyValuePair<TOD_StarParameters, float> item in base.Stack)
			{
				TOD_StarParameters key = item.Key;
				float num2 = base.Stack[item.Key];
				num += key.Size * num2;
			}
			float num3 = 1f;
			float num4 = 0f;
			// Add terms scale by weight; Multiply terms lerp from the running factor, so weight 0
			// leaves it and weight 1 applies Value in full.
			foreach (KeyValuePair<SkyboxModifier<float>, float> sizeModifier in SizeModifiers)
			{
				SkyboxModifier<float> key2 = sizeModifier.Key;
				float value = sizeModifier.Value;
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
			// Adds apply before the multiply factor; e.g. blend 2, add 1, factor 0.5 gives 1.5.
			// Negative results clamp to 0.
			return Mathf.Clamp((num + num4) * num3, 0f, float.MaxValue);
		}
	}

	public float Brightness
	{
		get
		{
			float num = 0f;
			foreach (KeyValuePair<TOD_StarParameters, float> item in base.Stack)
			{
				TOD_StarParameters key = item.Key;
				float num2 = base.Stack[item.Key];
				num += key.Brightness * num2;
			}
			float num3 = 1f;
			float num4 = 0f;
			foreach (KeyValuePair<SkyboxModifier<float>, float> brightnessModifier in BrightnessModifiers)
			{
				SkyboxModifier<float> key2 = brightnessModifier.Key;
				float value = brightnessModifier.Value;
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
	/// Modifiers must be cleared with the stack, or weights added by Apply keep accumulating across
	/// rebuilds.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();
		SizeModifiers.Clear();
		BrightnessModifiers.Clear();
	}
}
