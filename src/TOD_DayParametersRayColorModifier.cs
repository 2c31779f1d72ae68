/*
 * Adds this modifier's weight to the ray color table of a day-parameters stack, which
 * RayColorEvaluate later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_DayParameters/RayColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_DayParametersRayColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// Stacks of any other type are skipped, so the call does nothing for them.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.RayColorModifiers.ContainsKey(this))
			{
				// Repeated calls add to the stored weight instead of overwriting it.
				tOD_DayParametersStack.RayColorModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.RayColorModifiers[this] = weight;
			}
		}
	}
}
