/*
 * Puts this modifier into FogColorModifiers with its weight, or adds the weight to an existing
 * entry. Only a TOD_NightParametersStack is affected; any other stack returns at once.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Skybox Modifiers/TOD_NightParameters/FogColorModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
public class TOD_NightParametersFogColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.FogColorModifiers.ContainsKey(this))
		{
			tOD_NightParametersStack.FogColorModifiers[this] += weight;
			// Returning here keeps the weight from being overwritten below.
			return;
		}
		tOD_NightParametersStack.FogColorModifiers[this] = weight;
	}
}
