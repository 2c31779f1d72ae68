/*
 * Records this modifier in a terrain-imposter stack's ground-color table and accumulates its
 * weight across calls. A stack of any other type is ignored.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
[Name("Skybox Modifiers/TOD_TerrainImposter/GroundColorModifier")]
public class TOD_TerrainImposterGroundColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_TerrainImposterStack tOD_TerrainImposterStack = stackBase as TOD_TerrainImposterStack;
		if (tOD_TerrainImposterStack != null)
		{
			if (tOD_TerrainImposterStack.GroundColorModifiers.ContainsKey(this))
			{
				tOD_TerrainImposterStack.GroundColorModifiers[this] += weight;
			}
			else
			{
				tOD_TerrainImposterStack.GroundColorModifiers[this] = weight;
			}
		}
	}
}
