using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_SunParameters/MeshSizeModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_SunParametersMeshSizeModifier : SkyboxModifier<float>
{
	/// <summary>
	/// Accumulates this instance's weight in MeshSizeModifiers; applying it again adds rather than
	/// overwrites. Non-sun stacks are ignored.
	/// </summary>
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_SunParametersStack tOD_SunParametersStack = stackBase as TOD_SunParametersStack;
		if (tOD_SunParametersStack != null)
		{
			if (tOD_SunParametersStack.MeshSizeModifiers.ContainsKey(this))
			{
				tOD_SunParametersStack.MeshSizeModifiers[this] += weight;
			}
			else
			{
				tOD_SunParametersStack.MeshSizeModifiers[this] = weight;
			}
		}
	}
}
