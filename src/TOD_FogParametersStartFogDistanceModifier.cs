/*
 * Adds each Apply call's weight to this modifier's entry in StartFogDistanceModifiers on a
 * TOD_FogParametersStack. The stack's StartFogDistance getter reads the totals.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_FogParameters/StartFogDistanceModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_FogParametersStartFogDistanceModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_FogParametersStack tOD_FogParametersStack = stackBase as TOD_FogParametersStack;

		// Stacks of any other type are skipped without error.
		if (tOD_FogParametersStack == null)
		{
			return;
		}

		if (tOD_FogParametersStack.StartFogDistanceModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_FogParametersStackC = tOD_FogParametersStack.StartFogDistanceModifiers;
			dictionary = tOD_FogParametersStackC;
			// Weights accumulate across calls. For example, 0.25 applied twice gives 0.5 until
			// ClearStack empties the dictionary.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_FogParametersStack.StartFogDistanceModifiers[this] = weight;
		}
	}
}
