/*
 * Adds each Apply call's weight to this modifier's entry in MeshSizeModifiers on a
 * TOD_MoonParametersStack. The stack's MeshSize getter reads them.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

using UnityEngine;

[Name("Skybox Modifiers/TOD_MoonParameters/MeshSizeModifier"), SDKScript(InheritOveride = "SkyboxModifier<System.Single>", Full = false)]
public class TOD_MoonParametersMeshSizeModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_MoonParametersStack tOD_MoonParametersStack = stackBase as TOD_MoonParametersStack;

		// Stacks of any other type are ignored.
		if (tOD_MoonParametersStack == null)
		{
			return;
		}

		if (tOD_MoonParametersStack.MeshSizeModifiers.ContainsKey(this))
		{
			Dictionary<SkyboxModifier<float>, float> dictionary;
			var tOD_MoonParametersStackC = tOD_MoonParametersStack.MeshSizeModifiers;
			dictionary = tOD_MoonParametersStackC;
			// A second call adds its weight to the first. For example, 0.3 and 0.3 give 0.6.
			dictionary[this] = dictionary[this] + weight;
		}
		else
		{
			tOD_MoonParametersStack.MeshSizeModifiers[this] = weight;
		}
	}
}
