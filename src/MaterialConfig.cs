/*
 * Component holding a material type, its properties and an effect key. GetImpactNormal reflects
 * the normalized velocity about the surface normal.
 */
using UnityEngine;

[SDKScript]
public class MaterialConfig : HurtMonoBehavior
{
	public MaterialProperties NewMaterial;

	public EMaterialType Material;

	public EntityFluidEffectKey MinableEffect;

	// Use this for initialization
	public void Start()
	{
		
	}

	public static Vector3 GetImpactNormal(Vector3 velocity, Vector3 normal)
	{
		return Vector3.Reflect(velocity.normalized, normal);
	}
}
