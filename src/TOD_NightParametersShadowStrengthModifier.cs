/*
 * Stores or sums this modifier's weight in ShadowStrengthModifiers on a TOD_NightParametersStack,
 * where the ShadowStrength getter uses it. A stack of another type is ignored without error.
 */
using ParadoxNotion.Design;

[Name("Skybox Modifiers/TOD_NightParameters/ShadowStrengthModifier")]
[SDKScript(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_NightParametersShadowStrengthModifier : SkyboxModifier<float>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		if (!(stackBase is TOD_NightParametersStack tOD_NightParametersStack))
		{
			return;
		}
		if (tOD_NightParametersStack.ShadowStrengthModifiers.ContainsKey(this))
		{
			// Each later call in a pass increases the stored weight.
			tOD_NightParametersStack.ShadowStrengthModifiers[this] += weight;
			return;
		}
		tOD_NightParametersStack.ShadowStrengthModifiers[this] = weight;
	}
}
