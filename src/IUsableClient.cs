using uLink;
using UnityEngine;

// Token: 0x0200052E RID: 1326
[SDKScript]
public interface IUsableClient
{
	// Token: 0x06001F6C RID: 8044
	InteractionDisplayData GetDisplayData();

	// Token: 0x06001F6D RID: 8045
	void StartTouchClient();

	// Token: 0x06001F6E RID: 8046
	void EndTouchClient();

	// Token: 0x06001F6F RID: 8047
	void StartUse(WorldItemInteractClient usedBy, bool runServerBlastCast);

	// Token: 0x06001F70 RID: 8048
	void EndUse(WorldItemInteractClient usedBy);

	// Token: 0x06001F71 RID: 8049
	Vector3 GetPosition();

	// Token: 0x06001F72 RID: 8050
	bool HoldToUse();

	// Token: 0x06001F73 RID: 8051
	void ClientCloseInteraction();

	// Token: 0x06001F74 RID: 8052
	bool IsActive();

	// Token: 0x06001F75 RID: 8053
	bool HasInterface();

	// Token: 0x06001F76 RID: 8054
	int GetViewId();

	// Token: 0x06001F77 RID: 8055
	Sprite GetIcon();

	// Token: 0x06001F78 RID: 8056
	string GetNameKey();
}
