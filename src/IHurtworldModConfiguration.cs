/*
 * Describes a mod package for Steam Workshop publishing: it validates, pre-builds and packages its
 * assets, reports asset paths and export paths per build target, and tracks upload progress
 * through a nullable Steamworks UGC update handle, an item update status and processed and total
 * byte counts.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

[SDKScript(Full = true)]
public interface IHurtworldModConfiguration
{
	DateTime? BuildState { get; set; }

	string BuildStateMessage { get; set; }

	UGCUpdateHandle_t? UpdateHandle { get; set; }

	EItemUpdateStatus UpdateStatus { get; set; }

	ulong BytesProcessed { get; set; }

	ulong BytesTotal { get; set; }

	void UpdateBuildState();

	string GetTitle();

	string GetWorkshopUrl();

	bool Validate(out string errors);

	void SetPublishedFileID(ulong publishedFileId);

	ulong GetPublishedFileID();

	void FillSteamUpdateHandle(UGCUpdateHandle_t handle);

	Texture2D GetPreviewImage();

	string PackageForSteamUpload();

	string AssetLocation { get; set; }

	string GetFileExtension();

	string GetFriendlyName();

	string[] GetAssetPaths();

	string GetExpectedExportPath(int buildTarget);

	List<string> GetTags();

	bool OnPreBuild(out string error);

	bool IsDependantOnSharedAssets();
}
