/*
 * Produces an equipment camera offset by blending four authored pose clusters: first- or
 * third-person, each standing and crouching, each with a normal and a sighted position and Euler
 * rotation. OnEnable converts every cluster's Euler angles to quaternions and records where
 * rotations match within 1e-3. GetData relies on those cached values, so it must run after
 * OnEnable. It picks the perspective, blends each cluster by the sighted amount, then blends
 * standing and crouching by the crouch amount.
 */
using System;
using UnityEngine;

[Serializable, SDKScript]
public struct CameraConfigurationCluster
{
	public Vector3 SightedPosition;
 	public Vector3 NormalPosition;
 	public Vector3 SightedRotation;
 	public Vector3 NormalRotation;

	/// <summary>
	/// Filled only by CalculateQuaternions and not saved with the asset, so these stay at their
	/// defaults until it runs.
	/// </summary>
	[NonSerialized]
	public Quaternion NormalRotationQuaternion;
	[NonSerialized]
	public Quaternion SightedRotationQuaternion;
	[NonSerialized]
	public bool RotationsSame;

	public void CalculateQuaternions()
	{
		NormalRotationQuaternion = Quaternion.Euler(NormalRotation);
		SightedRotationQuaternion = Quaternion.Euler(SightedRotation);
		// Lets GetLerpedAmount skip the quaternion blend when the normal and sighted angles match
		// within 1e-3.
		RotationsSame = Mathfx.Approx(NormalRotation, SightedRotation, 1e-3f);
	}


	public void GetLerpedAmount(out Vector3 position, out Quaternion rotation, float sightedAmount)
	{
		// An amount of 0 gives NormalPosition and 1 gives SightedPosition; for example, normal
		// (0,0,0), sighted (0,0,2) and amount 0.25 give (0,0,0.5).
		position = Vector3.Lerp(NormalPosition, SightedPosition, sightedAmount);

		if (!RotationsSame)
		{
			rotation = Quaternion.Lerp(NormalRotationQuaternion, SightedRotationQuaternion, sightedAmount);
		}
		else
		{
			rotation = NormalRotationQuaternion;
		}
	}
	
}

[CreateAssetMenu(fileName = "EquipmentCameraConfiguration", menuName = "Assets/Player/Equipment Camera Configuration")]
public class EquipmentCameraConfiguration : HurtDataBaseScriptableObject
{
	public CameraConfigurationCluster FPSStanding;
	public CameraConfigurationCluster FPSCrouching;
	public CameraConfigurationCluster TPSStanding;
	public CameraConfigurationCluster TPSCrouching;

	[NonSerialized]
	public bool FPSRotationEqual;
	[NonSerialized]
	public bool TPSRotationEqual;

	public SpringVector3NoStore CamShakeSpring;

	public override void OnEnable()
	{
		base.OnEnable();

		FPSStanding.CalculateQuaternions();
		FPSCrouching.CalculateQuaternions();
		TPSStanding.CalculateQuaternions();
		TPSCrouching.CalculateQuaternions();

		// True only when both clusters keep a fixed rotation and their standing and crouching
		// normal rotations also match, so the whole perspective uses one rotation.
		FPSRotationEqual =
			FPSStanding.RotationsSame && FPSCrouching.RotationsSame &&
			Mathfx.Approx(FPSStanding.NormalRotation, FPSCrouching.NormalRotation, 1e-3f);
		TPSRotationEqual =
			TPSStanding.RotationsSame && TPSCrouching.RotationsSame &&
			Mathfx.Approx(TPSStanding.NormalRotation, TPSCrouching.NormalRotation, 1e-3f);

	}

	public void GetData(out Vector3 position, out Quaternion rotation, float crouchingAmount, float sightedAmount, bool fps)
	{
		CameraConfigurationCluster? prioritizedCluster = null;

		var normal = fps ? FPSStanding : TPSStanding;
		var crouch = fps ? FPSCrouching : TPSCrouching;

		// Crouch amounts above 0.999 or below 0.001 snap to a single cluster and skip the second
		// blend; for example, 0.9995 uses the crouching cluster alone.
		if (crouchingAmount > 0.999)
		{
			prioritizedCluster = crouch;
		}
		else if (crouchingAmount < 0.001)
		{
			prioritizedCluster = normal;
		}

		if (prioritizedCluster != null)
		{
			prioritizedCluster.Value
				.GetLerpedAmount(out position, out rotation, sightedAmount);
		}
		else
		{
		
		    Vector3 normalPosition, sightedPosition;
            Quaternion normalRotation, sightedRotation;

		    normal.GetLerpedAmount(out normalPosition, out normalRotation, sightedAmount);
            // Despite its name, sightedPosition receives the crouching cluster's sight-blended
            // pose.
            crouch.GetLerpedAmount(out sightedPosition, out sightedRotation, sightedAmount);

			// For example, a crouchingAmount of 0.5 places the camera halfway between the standing
			// and crouching results.
			position = Vector3.Lerp(normalPosition, sightedPosition, crouchingAmount);


			// Mid-crouch blends skip the rotation blend when all rotations of the perspective are equal.
			rotation = (fps ? FPSRotationEqual : TPSRotationEqual)
				? normal.NormalRotationQuaternion
				: Quaternion.Lerp(normalRotation, sightedRotation, crouchingAmount);
		}


	}


}
