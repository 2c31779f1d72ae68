using UnityEngine;

// Token: 0x02000503 RID: 1283
public interface IProjectile
{
	// Token: 0x06001EDB RID: 7899
	void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0f);

	// Token: 0x06001EDC RID: 7900
	IProjectileImpactBehavior GetImpactBehavior();

	// Token: 0x06001EDD RID: 7901
	GameObject GetGameObject();

	// Token: 0x06001EDE RID: 7902
	void SetData(bool owner, GameObject source);
}
