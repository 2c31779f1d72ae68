using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_SunParameters/MeshBrightnessModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_SunParametersMeshBrightnessModifier : SkyboxModifier<float>
{
	/// <summary>
	/// Sums weight per instance in MeshBrightnessModifiers, so the same modifier applied twice
	/// doubles its influence; other stacks are skipped.
	/// </summary>
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_SunParametersStack tOD_SunParametersStack = stackBase as TOD_SunParametersStack;
		if (tOD_SunParametersStack != null)
		{
			if (tOD_SunParametersStack.MeshBrightnessModifiers.ContainsKey(this))
			{
				tOD_SunParametersStack.MeshBrightnessModifiers[this] += weight;
			}
			else
			{
				tOD_SunParametersStack.MeshBrightnessModifiers[this] = weight;
			}
		}
	}
}
