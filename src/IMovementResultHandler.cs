using UnityEngine;

// Token: 0x020004E1 RID: 1249
public interface IMovementResultHandler
{
	// Token: 0x06001EAA RID: 7850
	void SetVelocity(Vector3 velocity);

	// Token: 0x06001EAB RID: 7851
	void SetIsGrounded(bool isGrounded, bool fromJump);

	// Token: 0x06001EAC RID: 7852
	void Die();

	// Token: 0x06001EAD RID: 7853
	void SetCrouchHeight(float value);

	// Token: 0x06001EAE RID: 7854
	void SetSightedAmount(float sightedAmount);

	// Token: 0x06001EAF RID: 7855
	void SetResting(bool isResting);

	// Token: 0x06001EB0 RID: 7856
	void SetLean(float lean);
}
