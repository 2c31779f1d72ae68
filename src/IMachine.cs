// Token: 0x020004D9 RID: 1241
[SDKScript]
public interface IMachine
{
	// Token: 0x170003F0 RID: 1008
	// (get) Token: 0x06001E82 RID: 7810
	// (set) Token: 0x06001E83 RID: 7811
	bool Powered { get; set; }

	// Token: 0x170003F1 RID: 1009
	// (get) Token: 0x06001E84 RID: 7812
	// (set) Token: 0x06001E85 RID: 7813
	VoidEventHandler Invalidated { get; set; }

	// Token: 0x170003F2 RID: 1010
	// (get) Token: 0x06001E86 RID: 7814
	Inventory Storage { get; }

	// Token: 0x170003F3 RID: 1011
	// (get) Token: 0x06001E87 RID: 7815
	EntityStats Stats { get; }

	// Token: 0x170003F4 RID: 1012
	// (get) Token: 0x06001E88 RID: 7816
	IUsable Usable { get; }

	// Token: 0x170003F5 RID: 1013
	// (get) Token: 0x06001E89 RID: 7817
	IUsableClient UsableClient { get; }

	// Token: 0x06001E8A RID: 7818
	void TogglePoweredClient();
}
