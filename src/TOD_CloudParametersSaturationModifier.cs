/*
 * Records this modifier's weight in a cloud-parameter stack's saturation table, which the stack's
 * Saturation property reads; any other stack type is ignored.
 */
using ParadoxNotion.Design;

[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
[Name("Skybox Modifiers/TOD_CloudParameters/SaturationModifier")]
public class TOD_CloudParametersSaturationModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_CloudParametersStack tOD_CloudParametersStack = stackBase as TOD_CloudParametersStack;
		if (tOD_CloudParametersStack != null)
		{
			// Applying the same modifier again before the stack is cleared adds to its weight.
			if (tOD_CloudParametersStack.SaturationModifiers.ContainsKey(this))
			{
				tOD_CloudParametersStack.SaturationModifiers[this] += weight;
			}
			else
			{
				tOD_CloudParametersStack.SaturationModifiers[this] = weight;
			}
		}
	}
}
