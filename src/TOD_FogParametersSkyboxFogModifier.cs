/*
 * Adds each Apply call's weight to this modifier's entry in SkyboxFogModifiers on a
 * TOD_FogParametersStack. The stack's SkyboxFog getter reads these totals.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_FogParameters/SkyboxFogModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_FogParametersSkyboxFogModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_FogParametersStack tOD_FogParametersStack = stackBase as TOD_FogParametersStack;

		// Any other stack type fails the cast, and the call does nothing.
		if (tOD_FogParametersStack == null)
		{
			return;
		}

		if (tOD_FogParametersStack.SkyboxFogModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_FogParametersStackC = tOD_FogParametersStack.SkyboxFogModifiers;
			dictionary = tOD_FogParametersStackC;
			// A second call adds to the stored weight instead of replacing it.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_FogParametersStack.SkyboxFogModifiers[this] = weight;
		}
	}
}
