using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

// Token: 0x020004A0 RID: 1184
[SDKScript(Full = true)]
public interface IHurtworldModConfiguration
{
	// Token: 0x17000348 RID: 840
	// (get) Token: 0x06001DCF RID: 7631
	// (set) Token: 0x06001DD0 RID: 7632
	DateTime? BuildState { get; set; }

	// Token: 0x17000349 RID: 841
	// (get) Token: 0x06001DD1 RID: 7633
	// (set) Token: 0x06001DD2 RID: 7634
	string BuildStateMessage { get; set; }

	// Token: 0x1700034A RID: 842
	// (get) Token: 0x06001DD3 RID: 7635
	// (set) Token: 0x06001DD4 RID: 7636
	UGCUpdateHandle_t? UpdateHandle { get; set; }

	// Token: 0x1700034B RID: 843
	// (get) Token: 0x06001DD5 RID: 7637
	// (set) Token: 0x06001DD6 RID: 7638
	EItemUpdateStatus UpdateStatus { get; set; }

	// Token: 0x1700034C RID: 844
	// (get) Token: 0x06001DD7 RID: 7639
	// (set) Token: 0x06001DD8 RID: 7640
	ulong BytesProcessed { get; set; }

	// Token: 0x1700034D RID: 845
	// (get) Token: 0x06001DD9 RID: 7641
	// (set) Token: 0x06001DDA RID: 7642
	ulong BytesTotal { get; set; }

	// Token: 0x06001DDB RID: 7643
	void UpdateBuildState();

	// Token: 0x06001DDC RID: 7644
	string GetTitle();

	// Token: 0x06001DDD RID: 7645
	string GetWorkshopUrl();

	// Token: 0x06001DDE RID: 7646
	bool Validate(out string errors);

	// Token: 0x06001DDF RID: 7647
	void SetPublishedFileID(ulong publishedFileId);

	// Token: 0x06001DE0 RID: 7648
	ulong GetPublishedFileID();

	// Token: 0x06001DE1 RID: 7649
	void FillSteamUpdateHandle(UGCUpdateHandle_t handle);

	// Token: 0x06001DE2 RID: 7650
	Texture2D GetPreviewImage();

	// Token: 0x06001DE3 RID: 7651
	string PackageForSteamUpload();

	// Token: 0x1700034E RID: 846
	// (get) Token: 0x06001DE4 RID: 7652
	// (set) Token: 0x06001DE5 RID: 7653
	string AssetLocation { get; set; }

	// Token: 0x06001DE6 RID: 7654
	string GetFileExtension();

	// Token: 0x06001DE7 RID: 7655
	string GetFriendlyName();

	// Token: 0x06001DE8 RID: 7656
	string[] GetAssetPaths();

	// Token: 0x06001DE9 RID: 7657
	string GetExpectedExportPath(int buildTarget);

	// Token: 0x06001DEA RID: 7658
	List<string> GetTags();

	// Token: 0x06001DEB RID: 7659
	bool OnPreBuild(out string error);

	// Token: 0x06001DEC RID: 7660
	bool IsDependantOnSharedAssets();
}
