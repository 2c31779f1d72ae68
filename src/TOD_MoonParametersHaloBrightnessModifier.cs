/*
 * Adds each Apply call's weight to this modifier's entry in HaloBrightnessModifiers on a
 * TOD_MoonParametersStack. The stack's HaloBrightness getter reads these totals.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_MoonParameters/HaloBrightnessModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_MoonParametersHaloBrightnessModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_MoonParametersStack tOD_MoonParametersStack = stackBase as TOD_MoonParametersStack;

		// Stacks of any other type are ignored.
		if (tOD_MoonParametersStack == null)
		{
			return;
		}

		if (tOD_MoonParametersStack.HaloBrightnessModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_MoonParametersStackC = tOD_MoonParametersStack.HaloBrightnessModifiers;
			dictionary = tOD_MoonParametersStackC;
			// A repeated call adds its weight to the existing one, so the total can exceed 1. The
			// stack's Lerp treats anything above 1 as 1 for Multiply modifiers.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_MoonParametersStack.HaloBrightnessModifiers[this] = weight;
		}
	}
}
