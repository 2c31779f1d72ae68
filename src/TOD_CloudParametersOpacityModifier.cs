/*
 * Records this modifier's weight in a cloud-parameter stack's opacity table, which the stack's
 * Opacity property reads; any other stack type is ignored.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_CloudParameters/OpacityModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_CloudParametersOpacityModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_CloudParametersStack tOD_CloudParametersStack = stackBase as TOD_CloudParametersStack;
		if (tOD_CloudParametersStack != null)
		{
			// Applying the same modifier again before the stack is cleared adds to its weight.
			if (tOD_CloudParametersStack.OpacityModifiers.ContainsKey(this))
			{
				tOD_CloudParametersStack.OpacityModifiers[this] += weight;
			}
			else
			{
				tOD_CloudParametersStack.OpacityModifiers[this] = weight;
			}
		}
	}
}
