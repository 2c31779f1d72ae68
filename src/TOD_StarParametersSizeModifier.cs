/*
 * Records this modifier in a star-parameters stack's size table and accumulates its weight across
 * calls, so 0.2 followed by 0.5 stores 0.7. A stack of any other type is ignored.
 */
using ParadoxNotion.Design;

[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
[Name("Skybox Modifiers/TOD_StarParameters/SizeModifier")]
public class TOD_StarParametersSizeModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_StarParametersStack tOD_StarParametersStack = stackBase as TOD_StarParametersStack;
		if (tOD_StarParametersStack != null)
		{
			if (tOD_StarParametersStack.SizeModifiers.ContainsKey(this))
			{
				tOD_StarParametersStack.SizeModifiers[this] += weight;
			}
			else
			{
				tOD_StarParametersStack.SizeModifiers[this] = weight;
			}
		}
	}
}
