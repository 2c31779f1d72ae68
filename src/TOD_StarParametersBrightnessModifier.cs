/*
 * Records this modifier in a star-parameters stack's brightness table and accumulates its weight,
 * so applying 0.3 and then 0.4 stores 0.7. A stack of any other type is ignored.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_StarParameters/BrightnessModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_StarParametersBrightnessModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_StarParametersStack tOD_StarParametersStack = stackBase as TOD_StarParametersStack;
		if (tOD_StarParametersStack != null)
		{
			if (tOD_StarParametersStack.BrightnessModifiers.ContainsKey(this))
			{
				tOD_StarParametersStack.BrightnessModifiers[this] += weight;
			}
			else
			{
				tOD_StarParametersStack.BrightnessModifiers[this] = weight;
			}
		}
	}
}
