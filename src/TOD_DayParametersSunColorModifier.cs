/*
 * Adds this modifier's weight to the sun color table of a day-parameters stack, which
 * SunColorEvaluate later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_DayParameters/SunColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_DayParametersSunColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// Stacks of any other type are skipped, so nothing is recorded for them.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.SunColorModifiers.ContainsKey(this))
			{
				// Weights sum across calls until ClearStack, so 0.5 applied twice is stored as 1.
				tOD_DayParametersStack.SunColorModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.SunColorModifiers[this] = weight;
			}
		}
	}
}
