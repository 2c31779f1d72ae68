/*
 * Accumulates this modifier's weight under LightColorModifiers in a TOD_NightParametersStack, for
 * LightColorEvaluate to use. Calls with any other stack type do nothing. The weight keeps adding
 * up until the stack is cleared.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_NightParameters/LightColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_NightParametersLightColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.LightColorModifiers.ContainsKey(this))
		{
			// Second and later calls add rather than set.
			tOD_NightParametersStack.LightColorModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.LightColorModifiers[this] = weight;
	}
}
