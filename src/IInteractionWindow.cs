using UnityEngine;

// Token: 0x020004BC RID: 1212
[SDKScript]
public interface IInteractionWindow
{
	// Token: 0x170003E7 RID: 999
	// (get) Token: 0x06001E2D RID: 7725
	bool IsOpen { get; }

	// Token: 0x06001E2E RID: 7726
	void Open();

	// Token: 0x06001E2F RID: 7727
	void Close();

	// Token: 0x06001E30 RID: 7728
	void SetContext(GameObject gameObject);

	// Token: 0x06001E31 RID: 7729
	bool RequiresInventory();
}
