/*
 * Adds this modifier to SkyColorModifiers on a TOD_NightParametersStack, or sums its weight with
 * the stored one. SkyColorEvaluate then applies it. Other stacks are ignored.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_NightParameters/SkyColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_NightParametersSkyColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.SkyColorModifiers.ContainsKey(this))
		{
			// The weight sum is not clamped here.
			tOD_NightParametersStack.SkyColorModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.SkyColorModifiers[this] = weight;
	}
}
