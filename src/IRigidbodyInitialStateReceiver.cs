using UnityEngine;

// Token: 0x0200050C RID: 1292
public interface IRigidbodyInitialStateReceiver
{
	// Token: 0x06001EEC RID: 7916
	void SetRigidbodyInitialState(Vector3 position, Vector3 velocity, Quaternion rotation, Vector3 angVel, bool isKinematic, float mass);
}
