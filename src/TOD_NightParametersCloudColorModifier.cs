/*
 * Records this modifier's weight in CloudColorModifiers, where CloudColorEvaluate reads it. A
 * later call on the same stack adds to the existing weight instead of replacing it. Any other
 * stack type returns at once.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_NightParameters/CloudColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_NightParametersCloudColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.CloudColorModifiers.ContainsKey(this))
		{
			// Summing keeps one entry per modifier instance.
			tOD_NightParametersStack.CloudColorModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.CloudColorModifiers[this] = weight;
	}
}
