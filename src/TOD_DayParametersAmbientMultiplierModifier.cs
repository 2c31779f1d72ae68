/*
 * Adds this modifier's weight to the ambient multiplier table of a day-parameters stack, which the
 * AmbientMultiplier property later reads to add or multiply the modifier's value.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_DayParameters/AmbientMultiplierModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_DayParametersAmbientMultiplierModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_DayParametersStack tOD_DayParametersStack = stackBase as TOD_DayParametersStack;
		// The cast yields null for other stack types, and then nothing is recorded.
		if (!(tOD_DayParametersStack == null))
		{
			if (tOD_DayParametersStack.AmbientMultiplierModifiers.ContainsKey(this))
			{
				// Weights accumulate until ClearStack, so two calls at 0.5 give a full weight of
				// 1.
				tOD_DayParametersStack.AmbientMultiplierModifiers[this] += weight;
			}
			else
			{
				tOD_DayParametersStack.AmbientMultiplierModifiers[this] = weight;
			}
		}
	}
}
