/*
 * Tuning asset for VehicleMotorbike's balance, lean, wheelie and air stabilizer controllers, with
 * angles in degrees.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Vehicles/Vehicle Motorbike Configuration")]
[SDKScript]
public class VehicleMotorbikeConfiguration : VehicleGroundedConfiguration
{
	public AnimationCurve DriftCurve;

	public float BalanceStrength = 200f;

	public float BalanceDamping = 20f;

	public float MaxAdditiveLean = 25f;

	public float MaxDriftLean = 45f;

	[Tooltip("in degrees per second")]
	public float MaxBalanceSpeed = 45f;

	public float MinMovingSpeed = 2.5f;

	/// <summary>
	/// Target roll when the bike is stopped.
	/// </summary>
	public float RestAngle = -10f;

	/// <summary>
	/// Evaluated at normalized speed, and its result is also the input to DriftCurve.
	/// </summary>
	public AnimationCurve BalanceRate;

	public float MonoControlStrength = 250f;

	public float MonoControlDamping = 25f;

	public float AirPitchStabilizerStrength;

	public float AirPitchStabilizerDamping;

	public float AirRollStabilizerStrength;

	public float AirRollStabilizerDamping;

	public float AirPitchNeutralOffset = -10f;

	/// <summary>
	/// The float.MaxValue defaults leave the air torques effectively unclamped.
	/// </summary>
	public float AirStabilizerPitchMax = float.MaxValue;

	public float AirStabilizerRollMax = float.MaxValue;
}
