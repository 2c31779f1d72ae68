/*
 * Assigns one of two water materials to a WaterBuilder's MeshRenderer, choosing by whether a depth
 * texture is available, and turns off shadow casting on that renderer.
 */
using UnityEngine;

[CreateAssetMenu( menuName = "Level/Water/HurtWater Builder")]
public class HurtWaterAssetBuilder : HurtDataBaseScriptableObject
{
	public Material WaterMaterial;
	public Material WaterMaterialNoDepth;

	public void Build( WaterBuilder builder, bool hasDepthTexture )
	{
		MeshRenderer renderer = builder.GetComponent<MeshRenderer>();
		renderer.material = !hasDepthTexture ? WaterMaterialNoDepth : WaterMaterial;
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
	}
}
