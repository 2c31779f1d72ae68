/*
 * Drives a character's Animator from gameplay state: movement velocity, grounding, crouch, aiming
 * pitch, sprint, weapon type, equip states and bow draw. It chooses between a first-person
 * animator, fetched only for the owner, and the third-person HighAnimator, and copies parameters
 * across when the view switches. Init must run before Update or SetEquipState because it builds
 * the state hashes, the per-weapon pose hashes and the pitch spring. Each frame, Update smooths
 * velocity through VelocitySpring and sets animator parameters. It also plays bow and up/down
 * poses at chosen normalized times and weights the sprint layer. SetEquipState moves the weapon
 * override layer between states by instant Play, cross-fade or a timed layer-weight fade that
 * UpdateLayerLerp advances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine.Events;

public class CharacterAnimationInputs : RefTrackedBehavior<CharacterAnimationInputs>, IMovementResultHandler
{
	/// <summary>
	/// Update widens this range to the smallest and largest vertical target velocity seen so far.
	/// </summary>
	public Vector2 jumpMinMax = new Vector2 (0f, 0f);

	public float CrouchWeight;

	/// <summary>
	/// World-space velocity from SetVelocity; Update rotates it into the look frame before it feeds
	/// VelocitySpring.
	/// </summary>
	private Vector3 _currentVelocity;
	/// <summary>
	/// Target draw amount, set through SetEquipState, SetFloat("DrawbackAmount") or a bow fire;
	/// _drawbackEffective eases toward it in Update.
	/// </summary>
	private float _drawbackAmount;
	private float _drawbackEffective;
	public AnimationCurve DrawingAmountCurve;

	public EEquipmentState DebugState;
	public float DebugStateValue;

	[NonSerialized]
	public Vector3 SightOffset;

	private Animator _firstPersonAnimator;
	/// <summary>
	/// Time.time when the character left the ground, -1 while grounded, or 1.0 after a jump;
	/// UpdateIsGrounded reads it.
	/// </summary>
	private float _ungroundedTime;
	public bool IsGrounded;
	public bool IsInWater;
	private bool _isGroundedEffective;
	public float PoseRotation;
	public float SightedAmount;
	public MuzzleFlash ThirdHighMuzzleFlashGameObject;
	public MuzzleFlash FirstMuzzleFlashGameObject;
	private MuzzleFlash _currentMuzzleFlash;
	/// <summary>
	/// Each prefix gets four hashes in Init (Up, Down, Left, Right); Update indexes the array by
	/// _animationWeaponType, so it needs an entry for every weapon type used.
	/// </summary>
	public string[] ULDRNames;
	public int[] ULDRWeaponIndexes;
	public SpringVector3 VelocitySpring;
	/// <summary>
	/// Holds speed/10 per state hash from SetAnimationSpeed; SetEquipState multiplies cross-fade
	/// durations by it, defaulting to 1. Example: speed 20 gives 2.0, so a 0.25 s fade takes 0.5 s.
	/// </summary>
	protected Dictionary<int, float> _stateNormalizedTimes = new Dictionary<int, float>();

	/// <summary>
	/// Lazily fetched from the level's FirstPersonManager only for the owner, so it stays null on
	/// remote characters.
	/// </summary>
	private Animator FirstPersonAnimator
	{
		get
		{
			if (IsOwner && LevelSingleton<FirstPersonManager>.LevelInstance != null && _firstPersonAnimator == null)
			{
				_firstPersonAnimator = LevelSingleton<FirstPersonManager>.LevelInstance.Animator;
			}
			return _firstPersonAnimator;
		}
	}

	public bool IsOwner { get; set; }

	public bool IsFirstPerson
	{
		get { return _isFirstPerson; }
	}



	/// <summary>
	/// Resets all per-character state so the component can be set up again; only the owner starts
	/// in first person.
	/// </summary>
	public void Init (bool isOwner)
	{
		SightOffset = Vector3.zero;
		IsOwner = isOwner;
		CrouchWeight = 0f;
		_currentVelocity = Vector3.zero;
		_drawbackAmount = 0f;
		_drawbackEffective = 0f;
		_ungroundedTime = 0F;
		IsGrounded = false;
		_isGroundedEffective = false;
		PoseRotation = 0f;
		SightedAmount = 0f;
		_animationWeaponType = 0;
		_sprintAmount = 0f;
		_isFirstPerson = isOwner;
		_currentAnimator = null;
		_stateNormalizedTimes.Clear ();
		_drawbackHash = Animator.StringToHash ("BowDraw");
		_sightedHash = Animator.StringToHash ("BowRaise");
		_bowFireString = "BowFire";
		_bowFireHash = Animator.StringToHash (_bowFireString);
		_bowNullHash = Animator.StringToHash ("BOW_NULL");

		HighLodBase.gameObject.SetActive (true);

		_weaponLayerWeightLerp = Vector2.zero;
		_weaponLayerWeightLerpTimes = Vector2.zero;
		_sprintAllowedLerp = 0f;

		CharacterMotorSimple motor = GetComponent<CharacterMotorSimple> ();
		if (motor != null)
		{
			// The motor's jump event now also calls OnJump, which fires JumpTrigger.
			motor.OnJump = (UnityAction)Delegate.Combine (motor.OnJump, new UnityAction (OnJump));
		}
		if (FirstPersonAnimator != null)
		{
			_firstPersonGameObject = FirstPersonAnimator.gameObject;
			FirstMuzzleFlashGameObject = _firstPersonGameObject.transform.GetComponentInChildrenDisabled<MuzzleFlash> ();
		}

		_nullHash = Animator.StringToHash ("NULL");
		_ULDRNameHashs = new int[ULDRNames.Length][];
		for (int i = 0; i < ULDRNames.Length; i++)
		{
			var prefix = ULDRNames[i];
			// Index 0 is Up and 1 is Down; Update plays only these two.
			_ULDRNameHashs[i] = new[]{Animator.StringToHash(prefix+"Up"), Animator.StringToHash(prefix+"Down"), Animator.StringToHash(prefix+"Left"), Animator.StringToHash(prefix+"Right")};
		}
		// The range -1.1..1.1 leaves margin around the -1..1 pose value; both target and current
		// are then set to 0.5.
		_upDownSpring = new SpringFloat (1.0f){Mass = 1f, Damping = 20f, Stiffness = 300f, TargetValue = 1.0f, MinValue=-1.1f, MaxValue = 1.1f};
		_upDownSpring.CurrentValue = 0.5f;
		_upDownSpring.TargetValue = 0.5f;
		if (HighAnimator && HighLodBase)
		{
		}
		else
		{
			Debug.LogWarning ("One of the animator slots is empty...");
		}
		UpdateVisiblePlayer ();
	}

	/// <summary>
	/// Picks the animator and muzzle flash for the current view. The muzzle flash is updated even
	/// when the animator is unchanged and the method returns early.
	/// </summary>
	public void UpdateVisiblePlayer ()
	{
		Animator newAnimator = _isFirstPerson ? FirstPersonAnimator : HighAnimator;


		_currentMuzzleFlash = _isFirstPerson ? FirstMuzzleFlashGameObject : ThirdHighMuzzleFlashGameObject;

		if (newAnimator == _currentAnimator)
		{
			return;
		}
		if (!_isFirstPerson)
		{
			Singleton<DisabledTransformStore>.Instance.SetStored (newAnimator.transform, false,true);
		}
		else
		{
			FirstPersonAnimator.gameObject.SetActive (true);
		}

		if (_currentAnimator != null)
		{
			// Carries parameters over so switching view keeps the current pose state.
			newAnimator.CopyParameters (_currentAnimator);
		}
		// Only the owner has a first-person rig, and it is active exactly while in first person.
		if (IsOwner && FirstPersonAnimator)
		{
			FirstPersonAnimator.gameObject.SetActive (_isFirstPerson);
		}




		// The flag passed with HighLodBase is true whenever the third-person animator is not the
		// one in use.
		Singleton<DisabledTransformStore>.Instance.SetStored (HighLodBase, HighAnimator != newAnimator,true);
		_currentAnimator = newAnimator;
		
	}

	public void OnPoolDestroy ()
	{
		Singleton<DisabledTransformStore>.Instance.SetStored (HighLodBase, false,true);
	}

	void Update () {
		// Runs before the vehicle and animator checks so weapon layer fades keep advancing in a
		// vehicle.
		UpdateLayerLerp ();
		if (_inVehicle)
		{
			return;
		}
		if (_currentAnimator == null || !_currentAnimator.isActiveAndEnabled)
		{
			return;
		}
		
		UpdateIsGrounded ();
		SetBool("Grounded", _isGroundedEffective);
		SetBool("Landed", IsGrounded);

		var magnitude = VelocitySpring.CurrentValue.magnitude;
		// A NaN magnitude is turned into 0 here; otherwise SetFloat would log an error and skip
		// the value.
		magnitude = float.IsNaN (magnitude) ? 0 : magnitude;
		SetFloat("Speed", magnitude);
		
		// Converts world velocity into the look frame, so VelocityX and VelocityZ are sideways and
		// forward relative to where the character looks.
		var invRot = Quaternion.Inverse (RotationToLook);

		// When positive, the velocity is turned further by up to -offset degrees around up, scaled
		// by SightedAmount. Example: offset 30 and SightedAmount 0.5 give -15°.
		float sightOffset = WeaponTypeSightedYRotOffset [_animationWeaponType];
		if (sightOffset > 0)
		{
			VelocitySpring.TargetValue = (Quaternion.AngleAxis (Mathf.Lerp (0, -sightOffset, SightedAmount), Vector3.up) * invRot) * _currentVelocity;
		}
		else
		{
			VelocitySpring.TargetValue = invRot * _currentVelocity;
		}
		VelocitySpring.Update (Time.deltaTime);
		SetFloat ("VelocityX", VelocitySpring.CurrentValue.x);
		// Uses the target rather than the spring value, so vertical motion reaches the animator
		// without spring lag.
		SetFloat ("VelocityY", VelocitySpring.TargetValue.y);
		SetFloat ("VelocityZ", VelocitySpring.CurrentValue.z);

		float yValue = VelocitySpring.TargetValue.y;
		if (jumpMinMax.x > yValue)
		{
			jumpMinMax.x = yValue;
		}
		if (jumpMinMax.y < yValue)
		{
			jumpMinMax.y = yValue;
		}

		// The sprint layer is index 5 on the third-person animator and 3 on the first-person one.
		if(!_isFirstPerson)
			_sprintLayer = 5;
		else
			_sprintLayer = 3;

		// Exponential ease: at 60 fps each frame closes about 8/60, roughly 13%, of the remaining
		// gap.
		_drawbackEffective = Mathf.Lerp (_drawbackEffective, (_drawbackAmount), 8 * Time.deltaTime);



		if (_isFirstPerson)
		{
			// For the bow (type 2), the draw pose appears only while the draw is in (0.01, 2) and
			// sighting is above 0.9. Otherwise the raise pose follows SightedAmount, and other
			// weapons hold BOW_NULL on layer 1.
			if (_animationWeaponType == 2)
			{
				if (CheckRange (_drawbackEffective, 0.01f, 2) && SightedAmount > 0.9)
				{
					PlaySafe (_currentAnimator, _drawbackHash, 1, _drawbackEffective);
				}
				else
				{
					PlaySafe (_currentAnimator, _sightedHash, 1, (SightedAmount));
				}
			}
			else
			{
				PlaySafe (_currentAnimator, _bowNullHash, 1, (0));
			}
		}
		else
		{
			// Calls the animator directly because SetFloat would reinterpret DrawbackAmount
			// through the curve instead of forwarding it.
			_currentAnimator.SetFloat ("DrawbackAmount", _drawbackEffective);
		}


		//SetSprintLayer
		_sprintAllowedLerp += (_stateHash == 0 ? 1 : -1) * _sprintAllowedLerpTime * Time.deltaTime;
		// Sprint permission rises at 3 per second while no equip state is active (_stateHash 0)
		// and falls at 3 per second otherwise, so it is fully blocked about 1/3 s after an equip
		// state starts.
		_sprintAllowedLerp = Mathf.Clamp01 (_sprintAllowedLerp);
		float sprintActual = Mathf.Min (_sprintAllowedLerp, _sprintAmount);
		_currentAnimator.SetLayerWeight (_sprintLayer, sprintActual);


		var currVelXZ = _currentVelocity.xz ();

		// While sprinting and moving horizontally, the body turns toward the movement direction
		// relative to the look, blended by sprint weight.
		if (sprintActual > 0.01f && !Mathf.Approximately (currVelXZ.sqrMagnitude, 0))
		{
			var lookRot = Quaternion.LookRotation (currVelXZ.x0z (0));
			var final = invRot * lookRot;
			HighLodBase.transform.localRotation = Quaternion.Lerp (Quaternion.identity, final, sprintActual);
		}
		else
		{
			HighLodBase.transform.localRotation = Quaternion.identity;
		}



		//aiming at.
		float updown = AimUpdownValue;
		// Wraps the pitch into -180..180, e.g. 350 becomes -10.
		updown = (updown > 180) ? updown - 360 : updown;
		updown = (updown < -180) ? updown + 360 : updown;
		// Maps 90° to 1 with the sign flipped; -10° gives a target of about 0.111.
		_upDownSpring.TargetValue = -updown / 90.0f;
		_upDownSpring.Update (Time.deltaTime);
		PoseRotation = _upDownSpring.CurrentValue;
		
		if (!_isFirstPerson)
		{
			_currentAnimator.SetFloat ("PoseUpDown", PoseRotation);
			
		// Zero or negative values play the Down pose at -PoseRotation, positive ones the Up pose,
		// always on layer 1.
		if (PoseRotation <= 0)
			{
				PlaySafe (_currentAnimator, _ULDRNameHashs[_animationWeaponType][1], 1, -(PoseRotation));
			}
			else
			{
				PlaySafe (_currentAnimator, _ULDRNameHashs[_animationWeaponType][0],  1, (PoseRotation));
			}
		}
		
	}

	/// <summary>
	/// Works on layer 4 in first person and 2 in third. A state hash of 0 means no equip state.
	/// Going to 0 fades the layer weight from 1 to 0, and leaving 0 plays the state and fades from
	/// 0 to 1. Between two states it cross-fades, and a zero transition time plays at once. The
	/// call is ignored when the hash matches the current or pending state, unless
	/// DisjointEquipState was called.
	/// </summary>
	public void SetEquipState (int stateHash, float normalizedTime, float transitionTime)
	{
		int layerIndex = _isFirstPerson ? 4 : 2;

		if (_animationWeaponType == 2 && stateHash == _drawbackHash)
		{
			// While drawing, the draw amount comes from the state's normalized time mapped through
			// the curve.
			_drawbackAmount = DrawingAmountCurve.Evaluate (normalizedTime);
		}

		if (_animationWeaponType == 2 && stateHash == _bowFireHash)
		{
			_drawbackAmount = 0f;
			SightedAmount = 0f;
            
			if (_isFirstPerson)
			{
				transitionTime = 0f;
			}
		}

		AnimatorStateInfo state = _currentAnimator.GetCurrentAnimatorStateInfo (layerIndex);
		if (_transitioningToStateHash != 0 && !_currentAnimator.IsInTransition (layerIndex))
		{
			_transitioningToStateHash = 0;
		}
		if ((_stateHash != stateHash && _transitioningToStateHash != stateHash) || _disjointEquip)
		{
			// A repeated NULL request is ignored even when forced by DisjointEquipState.
			if (_stateHash == _nullHash && _stateHash == stateHash)
			{
				return;
			}
			float speedPrevious = 1;
			if (!_stateNormalizedTimes.TryGetValue (_stateHash, out speedPrevious))
			{
				speedPrevious = 1.0f;
			}
			if (Mathf.Approximately (transitionTime, 0))
			{
				_currentAnimator.Play (stateHash, layerIndex, normalizedTime);
			}
			else
			{
				if (stateHash == 0 && _stateHash == 0)
				{
					ClearWeaponOverrideLayer ();
				}
				else if (stateHash == 0)
				{
					float time = Time.time;
					_weaponLayerWeightLerp = new Vector2 (1, 0);
					_weaponLayerWeightLerpTimes = new Vector2 (time, time + transitionTime);
					UpdateLayerLerp ();
				}
				else if (_stateHash == 0)
				{
					float time = Time.time;
					_weaponLayerWeightLerp = new Vector2 (0, 1);
					_weaponLayerWeightLerpTimes = new Vector2 (time, time + transitionTime);
					_currentAnimator.Play (stateHash, layerIndex, normalizedTime);
					UpdateLayerLerp ();
				}
				else
				{
					_currentAnimator.CrossFade (stateHash, transitionTime * speedPrevious, layerIndex, normalizedTime);
				}
				_stateHash = stateHash;

			}
			_transitioningToStateHash = stateHash;
			_disjointEquip = false;
			
		}
		else if (stateHash != _nullHash && _transitioningToStateHash == 0 && Mathf.Abs (state.normalizedTime - normalizedTime) > 0.05f)
		{
		}
	}

	/// <summary>
	/// With both times 0, InverseLerp yields 0, so the layer weight becomes 0 immediately.
	/// </summary>
	void ClearWeaponOverrideLayer ()
	{
		_weaponLayerWeightLerp = new Vector2 (0, 0);
		_weaponLayerWeightLerpTimes = new Vector2 (0, 0);
		UpdateLayerLerp ();
	}

	/// <summary>
	/// Interpolates the weight by Time.time between the stored start and end times. Example: a
	/// window of 10–10.5 at time 10.25 gives the midpoint weight.
	/// </summary>
	void UpdateLayerLerp ()
	{
		if (_currentAnimator == null)
			return;
		
		var lerpAmount = Mathf.Lerp (_weaponLayerWeightLerp.x, _weaponLayerWeightLerp.y, Mathf.InverseLerp (_weaponLayerWeightLerpTimes.x, _weaponLayerWeightLerpTimes.y, Time.time));
		
		if (_isFirstPerson)
		{
			_currentAnimator.SetLayerWeight (4, lerpAmount);
		}
		else
		{
			_currentAnimator.SetLayerWeight (2, lerpAmount);
			_currentAnimator.SetLayerWeight (4, lerpAmount);
		}
	}

	/// <summary>
	/// Makes the next SetEquipState re-apply its state even if the hash has not changed.
	/// </summary>
	public void DisjointEquipState ()
	{
		_disjointEquip = true;
	}

	public void SetAnimationSpeed (int nameHash, float speed)
	{
		_stateNormalizedTimes [nameHash] = speed / 10.0f;
		// The animator parameter name is the hash's cached string form.
		_currentAnimator.SetFloat(nameHash.CachedToString (), speed);
	}
	
	/// <summary>
	/// Reports ungrounded only after more than 0.5 s since _ungroundedTime; values of 0 or below
	/// count as grounded.
	/// </summary>
	void UpdateIsGrounded() 
	{
		_isGroundedEffective = true;
		if (_ungroundedTime > 0) 
		{
			float timeSince = Time.time;
			if (timeSince - _ungroundedTime > 0.5f)
			{
				_isGroundedEffective = false;
			}
		}
	}

	void PlaySafe(Animator inAnimator, int nameHash, int layerIndex, float normalizedTime)
	{
		// Keeps pose and draw values inside the clip, so inputs such as 1.1 from the spring play
		// the last frame.
		normalizedTime = Mathf.Clamp(normalizedTime, 0, 1);
		normalizedTime = Mathf.Clamp(normalizedTime, 0, 1);
		inAnimator.Play(nameHash, layerIndex, normalizedTime);
	}
	
	internal void ResetTrigger (string code)
	{
		if (_currentAnimator != null && _currentAnimator.isActiveAndEnabled)
		{
			_currentAnimator.ResetTrigger (code);
		}
	}

	internal void SetTrigger (string code)
	{
		// A bow Fire in first person is not forwarded; it clears draw and sighting instead.
		if (code == "Fire" && _animationWeaponType == 2 && _isFirstPerson)
		{
			_drawbackAmount = 0;
			SightedAmount = 0;
			return;
		}
		if (_currentAnimator != null && _currentAnimator.isActiveAndEnabled)
		{
			_currentAnimator.SetTrigger (code);
		}
	}
	
	internal void SetBool (string code, bool value)
	{
		if (_currentAnimator != null && _currentAnimator.isActiveAndEnabled)
		{
			_currentAnimator.SetBool (code, value);
		}
	}
	
	/// <summary>
	/// NaN or infinite values are logged and dropped.
	/// </summary>
	public void SetFloat(string code, float value)
	{
		if (float.IsNaN (value) || float.IsInfinity (value))
		{
			Debug.LogError ("Invalid values being set to animator");
			return;
		}
		
		if (code == "DrawbackAmount")
		{
			// DrawbackAmount never reaches the animator here: it is mapped through the curve into
			// the draw target, and Update forwards the eased value.
			value = DrawingAmountCurve.Evaluate(value);
			_drawbackAmount = value;
		}
		else if (_currentAnimator != null && _currentAnimator.isActiveAndEnabled)
		{
			_currentAnimator.SetFloat(code, value);
		}
	}
	
	public void SetInt(string code, int value)
	{
		if (_currentAnimator != null && _currentAnimator.isActiveAndEnabled)
		{
			_currentAnimator.SetInteger(code, value);
		}
	}
	
	/// <summary>
	/// Both bounds are exclusive.
	/// </summary>
	public bool CheckRange (float value, float min, float max)
	{
		return ((value > min) && (value < max));
	}

	public void SetupMuzzleFlash (Vector3 gunOffset, Vector3 gunFpsOffset)
	{
		// The server shows no muzzle flashes.
		if (uLink.Network.isServer)
		{
			return;
		}
		
		if (FirstMuzzleFlashGameObject != null)
		{
			FirstMuzzleFlashGameObject.SetOffset (gunFpsOffset);
		}
		
		
		if (ThirdHighMuzzleFlashGameObject != null)
		{
			ThirdHighMuzzleFlashGameObject.SetOffset (gunOffset);
		}
	}
	
	public void TriggerMuzzleFlash()
	{
		if (uLink.Network.isServer)
		{
			return;
		}
		
		// Uses the flash that UpdateVisiblePlayer chose for the current view.
		if (_currentMuzzleFlash != null)
		{
			_currentMuzzleFlash.Shoot();
		}
		else
		{
			Debug.LogWarning ("Muzzle Flash not assigned");
		}
	}

	public void Reset ()
	{
		SetTrigger ("EquipGeneral");
		SetWeaponType (0);
	}

	public void Die()
	{
		_currentAnimator.SetTrigger ("Die");
	}
	public void SetCrouchHeight (float target)
	{
		SetFloat ("CrouchAmount", target);
	}

	public void SetSightedAmount (float sightedAmount)
	{
		SetFloat ("SightedAmount", sightedAmount);
		// Kept locally because the bow pose choice and the sighted rotation offset read it.
		SightedAmount = sightedAmount;
	}

	public void SetResting (bool isResting)
	{
	}

	public void SetLean (float lean)
	{
	}

	public void SetVelocity (Vector3 velocity)
	{
		// A NaN velocity is logged but still stored.
		if (velocity.IsNan ())
		{
			Debug.LogWarning ("Nan velocity passed to animator");
		}
		_currentVelocity = velocity;
	}

	public void SetIsInWater (bool isInWater)
	{
		IsInWater = isInWater;
		SetBool ("IsSwimming", isInWater);
	}

	public void SetIsGrounded (bool isGrounded, bool fromJump)
	{
		// Only a grounded-to-airborne change records a time. After a jump the value 1.0 means any
		// Time.time past 1.5 reads as ungrounded at once, e.g. at time 30, 30 - 1 > 0.5.
		if (!isGrounded && IsGrounded)
		{
			if (fromJump)
			{
				_ungroundedTime = 1.0f;
			}
			else
			{
				_ungroundedTime = Time.time;
			}
		}
		else if (isGrounded)
		{
			_ungroundedTime = -1.0f;
		}
		IsGrounded = isGrounded;
	}



	public void SetWeaponType (int animationWeaponType)
	{
		// Types 11 and 12 keep the current weapon override layer weight; all others clear it.
		if (animationWeaponType != 11 && animationWeaponType != 12)
		{
			ClearWeaponOverrideLayer ();
		}
		_animationWeaponType = animationWeaponType;
		SetInt ("weaponType", _animationWeaponType);
		SetFloat("weaponTypeFloat", _animationWeaponType);
	}

	public void OnJump ()
	{
		SetTrigger("JumpTrigger");
	}

	/// <summary>
	/// Only the owner has a first-person animator, so other characters ignore this.
	/// </summary>
	public void SetFirstPerson (bool enable)
	{
		if (!IsOwner)
		{
			return;
		}

		if (enable == _isFirstPerson)
		{
			return;
		}
		
		_isFirstPerson = enable;
		UpdateVisiblePlayer();
	}

	public int GetWeaponType ()
	{
		return _animationWeaponType;
	}

	private int _animationWeaponType;

	private int _bowFireHash;
	private string _bowFireString;

	private Animator _currentAnimator;
	private int _drawbackHash;

	private GameObject _firstPersonGameObject;
	private int _bowNullHash;
	private int _sightedHash;

	private int _sprintLayer;
	
	public float MaxDecreaseSpeedChangeSpeed = 10;
	public float MaxIncreaseSpeedChangeSpeed = 15;
	public float MaxResetAngleSpeed = 100;

	private SpringFloat _upDownSpring;
	private float _sprintAmount;
	
	public Transform HighLodBase;
	public Animator HighAnimator;

	private bool _isFirstPerson;
	private bool _inVehicle;

	private int[][] _ULDRNameHashs;
	private int _nullHash;
	/// <summary>
	/// 0 means no equip state; the sprint layer and the weapon layer fades test for it.
	/// </summary>
	private int _stateHash;
	/// <summary>
	/// Hash of a state being transitioned to, 0 when none; it blocks duplicate requests during a
	/// transition.
	/// </summary>
	private int _transitioningToStateHash;
	private bool _disjointEquip;

	/// <summary>
	/// Pitch in degrees, wrapped and scaled in Update.
	/// </summary>
	[NonSerialized]
	public float AimUpdownValue;
	/// <summary>
	/// Look rotation used to bring velocity and hit directions into the character's frame.
	/// </summary>
	[NonSerialized]
	public Quaternion RotationToLook;

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		// Touches the store only if an instance exists.
		if (Singleton<DisabledTransformStore>.HasInstance ())
		{
			Singleton<DisabledTransformStore>.Instance.DestroyIfStored (HighLodBase);
		}
	}

	/// <summary>
	/// Zeroes the movement parameters and sprint layer and resets the body rotation, because Update
	/// stops driving them once _inVehicle is set.
	/// </summary>
	public void SetInVehicle (bool inVehicle)
	{
		SetFloat("VelocityX", 0);
		SetFloat("VelocityY", 0);
		SetFloat("VelocityZ", 0);
		SetFloat("Speed", 0);
		SetBool("Grounded", true);
		if(!_isFirstPerson)
			_currentAnimator.SetLayerWeight(5,0);
		HighLodBase.localRotation = Quaternion.identity;
		_inVehicle = inVehicle;
	}

	public float[] WeaponTypeSightedYRotOffset;
	
	private Vector2 _weaponLayerWeightLerp;
	private Vector2 _weaponLayerWeightLerpTimes;

	/// <summary>
	/// Rate per second at which sprint permission rises or falls.
	/// </summary>
	private float _sprintAllowedLerpTime = 3.0f;
	private float _sprintAllowedLerp;

	public void SetSprintAmount (float amount)
	{
		// Adds a dead zone: inputs up to about 0.286 give 0 and 1 gives 1, e.g. 0.5 gives 0.3.
		_sprintAmount = Mathf.Clamp01 (amount * 1.4f - 0.4f);
	}

	public void ImpactHit (Vector3 hitDirection)
	{
		// The hit direction is brought into the look frame and normalized, with Z negated before
		// being sent.
		var blocalVector = Quaternion.Inverse(RotationToLook) * hitDirection;
		blocalVector.Normalize();
		SetFloat("HitX", blocalVector.x);
		SetFloat("HitZ", -blocalVector.z);
		SetTrigger("Hit");
	}
	public void Respawn ()
	{

	}
}
