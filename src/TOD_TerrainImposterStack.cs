using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Exclude = true)]
public class TOD_TerrainImposterStack : SkyboxStackBase<TOD_TerrainImposter>
{
	public readonly Dictionary<SkyboxModifier<Color>, float> GroundColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public readonly Dictionary<SkyboxModifier<Color>, float> WallColorModifiers = new Dictionary<SkyboxModifier<Color>, float>();

	public Color GroundColorEvaluate(float t)
	{
		Color clear = Color.clear;
		foreach (KeyValuePair<TOD_TerrainImposter, float> item in base.Stack)
		{
			TOD_TerrainImposter key = item.Key;
			float num = base.Stack[item.Key];
			// Starts from clear (all zero), so an empty stack yields only the additive modifiers.
			clear += key.GroundColor.Evaluate(t) * num;
		}
		Color white = new Color(1f, 1f, 1f, 1f);
		Color black = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> groundColorModifier in GroundColorModifiers)
		{
			SkyboxModifier<Color> key2 = groundColorModifier.Key;
			float value = groundColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				black += key2.Value * value;
				break;
			case SkyboxModifierType.Multiply:
				// Multiply lerps per channel from white, so weight 0 keeps the colour and weight 1
				// multiplies fully by Value.
				white = Color.Lerp(white, white * key2.Value, value);
				break;
			}
		}
		// Unlike the float stacks, no clamp: channels may go above 1 or below 0.
		return (clear + black) * white;
	}

	public Color WallColorEvaluate(float t)
	{
		Color clear = Color.clear;
		foreach (KeyValuePair<TOD_TerrainImposter, float> item in base.Stack)
		{
			TOD_TerrainImposter key = item.Key;
			float num = base.Stack[item.Key];
			clear += key.WallColor.Evaluate(t) * num;
		}
		Color white = new Color(1f, 1f, 1f, 1f);
		Color black = new Color(0f, 0f, 0f, 0f);
		foreach (KeyValuePair<SkyboxModifier<Color>, float> wallColorModifier in WallColorModifiers)
		{
			SkyboxModifier<Color> key2 = wallColorModifier.Key;
			float value = wallColorModifier.Value;
			switch (key2.Type)
			{
			case SkyboxModifierType.Add:
				black += key2.Value * value;
				break;
			case SkyboxModifierType.Multiply:
				white = Color.Lerp(white, white * key2.Value, value);
				break;
			}
		}
		return (clear + black) * white;
	}

	/// <summary>
	/// Both colour modifier tables must reset with the stack, or summed weights carry over.
	/// </summary>
	public override void ClearStack()
	{
		base.ClearStack();
		GroundColorModifiers.Clear();
		WallColorModifiers.Clear();
	}
}
