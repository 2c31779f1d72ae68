using UnityEngine;

/// <summary>
/// Per-frame movement results read by rendering.
/// </summary>
public class PlayerMovementRenderOutputs
{
	// Outputs that both local and remote can use
	/// <summary>
	/// The net position of the player for this current physics frame
	/// </summary>
	public Vector3 Position;

	/// <summary>
	/// The net velocity of the player for this current physics frame
	/// </summary>
	public Vector3 Velocity;

	/// <summary>
	/// The current 'crouched' state that the player is in between 0-1
	/// </summary>
	public float CrouchHeight;

	/// <summary>
	/// How much the player should be sighted.
	/// 
	/// Sighted in half way between standing and crouching.
	/// Sprinting -> Crouching. Sprinting -> Walking -> Running -> Sprinting
	/// 
	/// Walking -> Running <-> Sprinting
	/// </summary>
	public float SightedAmount;

	/// <summary>
	/// Whether the player is runinng.. FOV tweaks
	/// </summary>
	public float SprintAmount;
	/// <summary>
	/// Whether the player is Grounded or not
	/// </summary>
	public bool IsGrounded;

	/// <summary>
	/// Whether the player is in the water or not
	/// </summary>
	public bool IsInWater;
	/// <summary>
	/// This flag is set for one frame if the player has jumped during that frame,
	/// rendering code uses this to FOV pop the player slightly if they've jumped
	/// </summary>
	public bool IsJump;
	
	/// <summary>
	/// The *remote* aim direction of the player in terms of where the camera is looking + bullet recoil.
	/// 
	/// Left = Lower Left
	/// Right = Lower Right
	/// Down = Down Down
	/// Up = bullet recoil + camera recoil
	/// </summary>
	public Vector3 AimDirection;

	/// <summary>
	/// ONLY USED FOR REMOTE RENDERING
	/// </summary>
	public Quaternion RenderFacingDirection;
	/// <summary>
	/// The Yaw output in degrees second range [-45, 45]
	/// 
	/// LEGACY -> should go away
	/// </summary>
	public float RenderUpDownRotation;
	/// <summary>
	/// The Yaw output in degrees second range [-45, 45]
	/// 
	/// LEGACY -> should go away
	/// </summary>
	public float AimEulerCache; 
}
