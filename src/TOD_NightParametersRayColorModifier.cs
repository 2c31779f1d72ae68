/*
 * Writes or increases this modifier's weight in RayColorModifiers, which RayColorEvaluate folds
 * into its result. Stacks of any other type are skipped, and repeated calls sum their weights.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_NightParameters/RayColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_NightParametersRayColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.RayColorModifiers.ContainsKey(this))
		{
			// Accumulated weights stay until ClearStack.
			tOD_NightParametersStack.RayColorModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.RayColorModifiers[this] = weight;
	}
}
