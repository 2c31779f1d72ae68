/*
 * Adds this modifier's weight to the light color table of a day-parameters stack, which
 * LightColorEvaluate later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_DayParameters/LightColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_DayParametersLightColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// The cast gives null for other stack types, and then nothing is recorded.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.LightColorModifiers.ContainsKey(this))
			{
				// Existing entries grow by the new weight rather than being replaced.
				tOD_DayParametersStack.LightColorModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.LightColorModifiers[this] = weight;
			}
		}
	}
}
