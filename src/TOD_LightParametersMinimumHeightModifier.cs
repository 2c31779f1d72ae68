/*
 * Adds each Apply call's weight to this modifier's entry in MinimumHeightModifiers on a
 * TOD_LightParametersStack. The stack's MinimumHeight getter blends it in.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_LightParameters/MinimumHeightModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_LightParametersMinimumHeightModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_LightParametersStack tOD_LightParametersStack = stackBase as TOD_LightParametersStack;

		// Stacks of any other type are left untouched.
		if (tOD_LightParametersStack == null)
		{
			return;
		}

		if (tOD_LightParametersStack.MinimumHeightModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_LightParametersStackC = tOD_LightParametersStack.MinimumHeightModifiers;
			dictionary = tOD_LightParametersStackC;
			// The weight is summed with any weight already stored for this modifier, so repeated
			// calls strengthen its effect until the stack is cleared.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_LightParametersStack.MinimumHeightModifiers[this] = weight;
		}
	}
}
