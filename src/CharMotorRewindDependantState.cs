/*
 * Holds one character's motor values for crouching, aiming, sprinting, grounding, water,
 * perspective and jump timing. SetValuesFrom copies another state into this one, except
 * SightedState, AimRotation and LastSimulationPosition. Reset returns the copied values and
 * SightedState to a standing, grounded, first-person state, and leaves AimRotation and
 * LastSimulationPosition as they were.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScriptAttribute(Full = true)]
public class CharMotorRewindDependantState
{
	public void SetValuesFrom(CharMotorRewindDependantState state)
	{
		this.CrouchHeight = state.CrouchHeight;
		this.CrouchVelocity = state.CrouchVelocity;
		this.GroundNormal = state.GroundNormal;
		this.IsCrouching = state.IsCrouching;
		this.IsGrounded = state.IsGrounded;
		this.Perspective = state.Perspective;
		this.PreMoveVelocity = state.PreMoveVelocity;
		this.SightedAmount = state.SightedAmount;
		this.SightedVelocity = state.SightedVelocity;
		this.TicksSinceJump = state.TicksSinceJump;
		this.IsSprinting = state.IsSprinting;
		this.SprintAmount = state.SprintAmount;
		this.IsHeadLook = state.IsHeadLook;
		this.IsInWater = state.IsInWater;
	}

	internal void Reset()
	{
		this.SightedState = false;
		this.CrouchHeight = 0f;
		this.CrouchVelocity = 0f;
		this.GroundNormal = Vector3.zero;
		this.IsCrouching = false;
		// Reset leaves the character grounded, while every other flag is cleared.
		this.IsGrounded = true;
		this.Perspective = EPerspective.FirstPerson;
		this.PreMoveVelocity = Vector3.zero;
		this.SightedAmount = 0f;
		this.SightedVelocity = 0f;
		this.TicksSinceJump = 0;
		this.IsSprinting = false;
		this.SprintAmount = 0f;
		this.IsHeadLook = false;
		this.IsInWater = false;
	}

	public float CrouchHeight;

	public float CrouchVelocity;

	public Vector3 GroundNormal;

	public bool IsCrouching;

	public bool IsGrounded;

	public EPerspective Perspective;

	public Vector3 PreMoveVelocity;

	public float SightedAmount;

	public bool SightedState;

	public float SightedVelocity;

	/// <summary>
	/// This is a byte, so it can only count from 0 to 255.
	/// </summary>
	public byte TicksSinceJump;

	public bool IsSprinting;

	public float SprintAmount;

	public Quaternion AimRotation;

	public bool IsHeadLook;

	public Vector3 LastSimulationPosition;

	public bool IsInWater;
}
