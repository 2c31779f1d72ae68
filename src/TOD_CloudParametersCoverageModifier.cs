/*
 * Records this modifier's weight in a cloud-parameter stack's coverage table, which the stack's
 * Coverage property reads; any other stack type is ignored.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_CloudParameters/CoverageModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_CloudParametersCoverageModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_CloudParametersStack tOD_CloudParametersStack = stackBase as TOD_CloudParametersStack;
		if (tOD_CloudParametersStack != null)
		{
			// Applying the same modifier again before the stack is cleared adds to its weight.
			if (tOD_CloudParametersStack.CoverageModifiers.ContainsKey(this))
			{
				tOD_CloudParametersStack.CoverageModifiers[this] += weight;
			}
			else
			{
				tOD_CloudParametersStack.CoverageModifiers[this] = weight;
			}
		}
	}
}
