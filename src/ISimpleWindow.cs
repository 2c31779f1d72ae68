using UnityEngine;

// Token: 0x02000514 RID: 1300
[HurtDBPublish]
[SDKScript]
public interface ISimpleWindow
{
	// Token: 0x06001F14 RID: 7956
	void Close();

	// Token: 0x06001F15 RID: 7957
	void Open();

	// Token: 0x06001F16 RID: 7958
	GameObject GetGameObject();

	// Token: 0x06001F17 RID: 7959
	string GetWindowTitle();

	// Token: 0x06001F18 RID: 7960
	HurtUIBuilder GetUIBuilder();

	// Token: 0x06001F19 RID: 7961
	bool HasFocus();

	// Token: 0x06001F1A RID: 7962
	string GetWindowIdentifierKey();

	// Token: 0x06001F1B RID: 7963
	void Initialise();

	// Token: 0x06001F1C RID: 7964
	bool ShouldLockInput();

	// Token: 0x06001F1D RID: 7965
	bool ShouldLockInput4RealThisTime();
}
