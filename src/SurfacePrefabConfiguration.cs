/*
 * Surface-mover configuration whose mask replaces the mover's default raycast mask.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Construction/Prefab Config Surface")]
public class SurfacePrefabConfiguration : ConstructionPrefabConfiguration
{
	public LayerMask Mask = LayerMaskManager.TerrainConstructionsMachines;
}
