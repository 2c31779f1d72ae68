/*
 * Adds this modifier's weight to the reflection multiplier table of a day-parameters stack, which
 * the ReflectionMultiplier property later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_DayParameters/ReflectionMultiplierModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_DayParametersReflectionMultiplierModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// The cast yields null for other stack types, and then the call does nothing.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.ReflectionMultiplierModifiers.ContainsKey(this))
			{
				// Weights sum across calls until the stack is cleared, so 0.5 twice gives 1.
				tOD_DayParametersStack.ReflectionMultiplierModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.ReflectionMultiplierModifiers[this] = weight;
			}
		}
	}
}
