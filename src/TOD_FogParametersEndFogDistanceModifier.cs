/*
 * Records, on a TOD_FogParametersStack, how strongly this modifier is applied to the end fog
 * distance by summing the weight of every Apply call under this modifier's key. The stack's
 * EndFogDistance getter later reads these totals.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_FogParameters/EndFogDistanceModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_FogParametersEndFogDistanceModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_FogParametersStack tOD_FogParametersStack = stackBase as TOD_FogParametersStack;

		// A stack of any other type fails the cast and gets no entry, so Apply silently does
		// nothing.
		if (tOD_FogParametersStack == null)
		{
			return;
		}

		if (tOD_FogParametersStack.EndFogDistanceModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_FogParametersStackC = tOD_FogParametersStack.EndFogDistanceModifiers;
			dictionary = tOD_FogParametersStackC;
			// Repeated calls add up: applying with 0.3 and then 0.5 leaves 0.8 for this modifier
			// until the stack is cleared.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_FogParametersStack.EndFogDistanceModifiers[this] = weight;
		}
	}
}
