/*
 * Adds this modifier's weight to the ambient color table of a day-parameters stack, which
 * AmbientColorEvaluate later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_DayParameters/AmbientColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_DayParametersAmbientColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// Stacks of any other type are left untouched, so the call does nothing for them.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.AmbientColorModifiers.ContainsKey(this))
			{
				// Repeated calls before ClearStack sum their weights, so 0.3 applied twice is
				// stored as 0.6.
				tOD_DayParametersStack.AmbientColorModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.AmbientColorModifiers[this] = weight;
			}
		}
	}
}
