/*
 * Adds this modifier's weight to the fog color table of a day-parameters stack, which
 * FogColorEvaluate later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_DayParameters/FogColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_DayParametersFogColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// Stacks of any other type are left alone, so the call has no effect on them.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.FogColorModifiers.ContainsKey(this))
			{
				// Weights sum across calls, so 0.25 applied three times is stored as 0.75.
				tOD_DayParametersStack.FogColorModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.FogColorModifiers[this] = weight;
			}
		}
	}
}
