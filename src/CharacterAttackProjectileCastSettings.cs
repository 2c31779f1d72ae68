/*
 * Asset holding a character projectile attack's launch settings: projectile, cast offset and
 * direction, sound, collision mask, speed, recoil and scatter.
 */
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "ProjectileSettings", menuName = "Items/Character Attack Projectile Cast")]
[HurtDBPublish]
public class CharacterAttackProjectileCastSettings : ScriptableObject
{
	public ProjectileConfiguration Projectile;

	public Vector3 CastPosition;

	public Vector3 DirectionOffset;

	public ImpulseSoundConfig FireSound;

	public LayerMask CollideMask;

	public float LaunchVelocity;

	public RecoilProfile RecoilProfile;

	public EProjectileScatterPattern ScatterPattern;

	public float ScatterSpreadConstant;

	/// <summary>
	/// Reads DirectionOffset as Euler angles in degrees and returns them as a rotation.
	/// </summary>
	internal Quaternion GetDirectionEuler()
	{
		return Quaternion.Euler(DirectionOffset);
	}
}
