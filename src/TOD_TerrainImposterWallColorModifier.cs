/*
 * Records this modifier in a terrain-imposter stack's wall-color table and accumulates its weight
 * across calls, so 0.25 applied twice stores 0.5. A stack of any other type is ignored.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full = false, InheritOveride = "SkyboxModifier<UnityEngine.Color>")]
[Name("Skybox Modifiers/TOD_TerrainImposter/WallColorModifier")]
public class TOD_TerrainImposterWallColorModifier : SkyboxModifier<Color>
{
	public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
	{
		TOD_TerrainImposterStack tOD_TerrainImposterStack = stackBase as TOD_TerrainImposterStack;
		if (tOD_TerrainImposterStack != null)
		{
			if (tOD_TerrainImposterStack.WallColorModifiers.ContainsKey(this))
			{
				tOD_TerrainImposterStack.WallColorModifiers[this] += weight;
			}
			else
			{
				tOD_TerrainImposterStack.WallColorModifiers[this] = weight;
			}
		}
	}
}
