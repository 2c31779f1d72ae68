using UnityEngine;

/// <summary>
/// Receives movement results: velocity, grounding with a jump flag, crouch height, sighting,
/// resting, lean and death.
/// </summary>
public interface IMovementResultHandler
{
	void SetVelocity(Vector3 velocity);

	void SetIsGrounded(bool isGrounded, bool fromJump);

	void Die();

	void SetCrouchHeight(float value);

	void SetSightedAmount(float sightedAmount);

	void SetResting(bool isResting);

	void SetLean(float lean);
}
