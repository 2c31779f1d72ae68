/*
 * Adds this float modifier's weight into ReflectionMultiplierModifiers of a
 * TOD_NightParametersStack, keyed by this instance. The ReflectionMultiplier getter reads it. Any
 * other stack type returns without change, and repeated calls add up.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_NightParameters/ReflectionMultiplierModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_NightParametersReflectionMultiplierModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.ReflectionMultiplierModifiers.ContainsKey(this))
		{
			// The first call for an instance takes the set below.
			tOD_NightParametersStack.ReflectionMultiplierModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.ReflectionMultiplierModifiers[this] = weight;
	}
}
