using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_SunParameters/MeshContrastModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_SunParametersMeshContrastModifier : SkyboxModifier<float>
{
	/// <summary>
	/// Repeated applies add to this instance's weight in MeshContrastModifiers; stacks of other
	/// types do nothing.
	/// </summary>
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_SunParametersStack tOD_SunParametersStack = stackBase as TOD_SunParametersStack;
		if (tOD_SunParametersStack != null)
		{
			if (tOD_SunParametersStack.MeshContrastModifiers.ContainsKey(this))
			{
				tOD_SunParametersStack.MeshContrastModifiers[this] += weight;
			}
			else
			{
				tOD_SunParametersStack.MeshContrastModifiers[this] = weight;
			}
		}
	}
}
