/*
 * Adds each Apply call's weight to this modifier's entry in a TOD_FogParametersStack's
 * HeightBiasModifiers. The stack's HeightBias getter then blends the modifier in.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_FogParameters/HeightBiasModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_FogParametersHeightBiasModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_FogParametersStack tOD_FogParametersStack = stackBase as TOD_FogParametersStack;

		// Stacks of any other type are ignored.
		if (tOD_FogParametersStack == null)
		{
			return;
		}

		if (tOD_FogParametersStack.HeightBiasModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_FogParametersStackC = tOD_FogParametersStack.HeightBiasModifiers;
			dictionary = tOD_FogParametersStackC;
			// Weights from several calls accumulate, so two calls of 0.5 give a full weight of 1
			// for this modifier.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_FogParametersStack.HeightBiasModifiers[this] = weight;
		}
	}
}
