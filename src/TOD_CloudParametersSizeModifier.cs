/*
 * Records this modifier's weight in a cloud-parameter stack's size table, which the stack's Size
 * property reads; any other stack type is ignored.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_CloudParameters/SizeModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_CloudParametersSizeModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_CloudParametersStack tOD_CloudParametersStack = stackBase as TOD_CloudParametersStack;
		if (tOD_CloudParametersStack != null)
		{
			// Applying the same modifier again before the stack is cleared adds to its weight.
			if (tOD_CloudParametersStack.SizeModifiers.ContainsKey(this))
			{
				tOD_CloudParametersStack.SizeModifiers[this] += weight;
			}
			else
			{
				tOD_CloudParametersStack.SizeModifiers[this] = weight;
			}
		}
	}
}
