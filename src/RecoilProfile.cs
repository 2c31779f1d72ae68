using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the recoil and sway configuration for an item.
/// </summary>
[SDKScript]
[CreateAssetMenu(fileName = "RecoilProfile", menuName = "Items/Recoil Profile")]
public class RecoilProfile : HurtDataBaseScriptableObject
{
	

	public SpringVector2 SimRecoilSpring;

	[Tooltip("X: Scale recoil lookup "
	         + "Y: Camera shake force")]
	public Vector3 PropertyScale;

	public AnimationCurve InacuracyCurve = AnimationCurve.Linear(0, 0, 10, 4);
	public AnimationCurve SightedInacuracyCurve = AnimationCurve.Linear(0, 0, 10, 1);
	
	public AnimationCurve RecoilCurve = AnimationCurve.Linear(0, 0, 10, 4);
	public AnimationCurve SightedRecoilCurve = AnimationCurve.Linear(0, 0, 10, 1);
	
	public float MovementInacuracyMultiplier = 1;
	public float NotGroundedInacuracyConstant = 0.0f;
	public float NotGroundedInacuracyMultiplier = 1;
	public float CrouchingInacuracyMultiplier = 1;

	public float MovementInacuracyConstant = 0.0f;
	
	public float SightedVelocityPunch;

	public float RecoilBaseWidth = .5f;
	public float RecoilBaseHeight = 1f;
	public float RecoilHeightGuaranteed = .6f;
	public int MaxRecoilIndex = 10;

	/// <summary>
	/// Holds the scatter pattern used to pick the random recoil direction
	/// </summary>
	[NonSerialized]
	private List<Vector3> _scatterConfig;

	public override void OnEnable()
	{
		base.OnEnable();
	}


	public void CalculateRecoilSprung(Vector3 recoilAmount, out Quaternion bulletAimRotation, out Quaternion gunRotation)
	{
		//Apply the given recoil amount as a rotational displacement to get the rotation
		bulletAimRotation = Quaternion.AngleAxis(recoilAmount.x, Vector3.right) * Quaternion.AngleAxis(recoilAmount.y, Vector3.up);

		//When bound the rotation of the gun is the same as having no gun
		gunRotation = bulletAimRotation;
	}


	/// <summary>
	/// 
	/// Calculate the inacuracy vector of the weapon
	/// <remarks> When sighted the inacuracy colors
	/// what spread the player experiences when firing the weapon itself. When
	/// hipfire, inacuracy represents the inacuracy of the wepaon
	/// as well as the spread of the player's firing
	/// </remarks>
	/// </summary>
	/// <returns></returns>
	public float CalculateInacuracy(float recoilIndex, CharMotorRewindDependantState motorState, float movementMultiplier = 1.0f, float hipfireMultiplier = 1.0f)
	{
		float sightedAmount = motorState.SightedAmount;
		// The sighted curve replaces the hip-fire curve only above 0.9 sight amount. The hipfire
		// multiplier applies only to the hip curve.
		float inacuracy = sightedAmount > .9f ? SightedInacuracyCurve.Evaluate(recoilIndex) : InacuracyCurve.Evaluate(recoilIndex) * hipfireMultiplier;
		
		// This is squared speed: the thresholds 5 and 25 match speeds of about 2.24 and 5.
		float velocity = motorState.PreMoveVelocity.sqrMagnitude;
		
		// Airborne, crouched and moving are exclusive, checked in that order, so an airborne
		// player gets no movement or crouch terms.
		if (!motorState.IsGrounded)
		{
			inacuracy = NotGroundedInacuracyMultiplier * inacuracy + NotGroundedInacuracyConstant;
		}
		else if (motorState.CrouchHeight < .1f)
		{
			inacuracy *= CrouchingInacuracyMultiplier;
		}
		else if (velocity > 5)
		{
			// At a squared speed of 15, aimAmount is 0.5, so each multiplier and the constant is
			// halfway toward its configured value.
			var aimAmount = Mathf.InverseLerp(5, 25, velocity);
			
			inacuracy = Mathf.Lerp(1f, MovementInacuracyMultiplier, aimAmount) * inacuracy +
			            Mathf.Lerp(0, MovementInacuracyConstant, aimAmount);
			inacuracy *= Mathf.Lerp(1, movementMultiplier, aimAmount);
			
		}

		return inacuracy;
	}



	public Vector2 GetRecoilAmount(float sightedAmount, int randomSeed, int bulletIndex)
	{
		if (_scatterConfig == null)
		{
			_scatterConfig = Singleton<BallisticsManagerBase>.Instance
				.GetScatterPattern(EProjectileScatterPattern.DistrubtedCircle, 40);
		}

		
		
		if (_scatterConfig.Count == 0)
		{
			Debug.Log("Empty scatter config");
			return Vector3.zero;
		}
		

		// The random byte from the seed picks the pattern entry, so every machine using the same
		// seed gets the same recoil direction.
		Vector3 xyIndex = _scatterConfig[Singleton<RuntimeAssetManager>.Instance.GetRandomByte(randomSeed) % _scatterConfig.Count];
		
		
		// Sight amount blends the hip and sighted recoil curves, both looked up by bullet index.
		float amount = Mathf.Lerp(RecoilCurve.Evaluate(bulletIndex), SightedRecoilCurve.Evaluate(bulletIndex), sightedAmount);
		
		// The vertical part is height times (1 - guaranteed) plus a scattered share. With the
		// defaults and y = 0, that is (0.5·0.6 + 0.4)·amount = 0.7·amount.
		return new Vector2(((xyIndex.y + 0.5f) * (RecoilBaseHeight * RecoilHeightGuaranteed) + RecoilBaseHeight * (1.0f - RecoilHeightGuaranteed)) * amount, xyIndex.x * RecoilBaseWidth * amount);
	}
}
