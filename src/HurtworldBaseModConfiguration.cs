/*
 * Abstract ScriptableObject base for workshop item settings, shared by the mod and level
 * configurations. It holds the Unity-serialized metadata: title, friendly name, preview image,
 * published file ID, asset manifest and overrides. It also holds auto-properties for build and
 * upload status, which Unity does not serialize. Subclasses supply the file extension, tags,
 * validation, pre-build check, Steam update handle contents, packaging and export path. The
 * serialization callbacks are empty virtual hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;

[SDKScript(Full=true)]
public abstract class HurtworldBaseModConfiguration : ScriptableObject, ISerializationCallbackReceiver, IHurtworldModConfiguration
{
    public bool UsesSharedAssets = true;
    
    public string Title = "Unnamed Workshop Item";

    /// <summary>
    /// Hidden from the inspector so it is only set by code, not edited by hand.
    /// </summary>
    [HideInInspector]
    public int BuildNumber;
    [HideInInspector]
    public string LastBuiltVersion;

    public string FriendlyName;
    public Texture2D PreviewImage;
    /// <summary>
    /// Used to build the workshop page address here, and by subclasses as the file-name prefix of
    /// the packaged item.
    /// </summary>
    public ulong PublishedFileId;

    public HurtAssetManifestFile AssetManifest;

    public List<ModAssetOverride> AssetOverrides = new List<ModAssetOverride>();


    public List<Sprite> Sprites;

    /// <summary>
    /// Unity calls this before writing the asset; the level configuration overrides it to derive
    /// SceneName.
    /// </summary>
    public virtual void OnBeforeSerialize()
    {

    }

    public virtual void OnAfterDeserialize()
    {

    }



    public abstract string GetFileExtension();

    public abstract void UpdateBuildState();
    public abstract List<string> GetTags();

    public abstract bool OnPreBuild(out string error);

    public abstract bool Validate(out string errors);

    public abstract void FillSteamUpdateHandle(UGCUpdateHandle_t handle);


    /// <summary>
    /// Status is kept in auto-properties, which Unity does not serialize, so it does not persist in
    /// the asset.
    /// </summary>
    public bool IsUploading { get; set; }

    public string GetFriendlyName()
    {
        return FriendlyName;
    }

    public abstract string PackageForSteamUpload();
    
    public string BuildStateMessage { get; set; }
    public ulong BytesProcessed { get; set; }
    public ulong BytesTotal { get; set; }

    /// <summary>
    /// Holds the last build time, or null when no built file was found (see the subclasses'
    /// UpdateBuildState).
    /// </summary>
    public DateTime? BuildState
    {
        get; set;
    }

    public UGCUpdateHandle_t? UpdateHandle
    {
        get; set;
    }

    public EItemUpdateStatus UpdateStatus { get; set; }

    public string AssetLocation
    {
        get; set;
    }

    public bool IsDependantOnSharedAssets()
    {
        return UsesSharedAssets;
    }

    public string GetTitle()
    {
        return Title;
    }

    public string GetWorkshopUrl()
    {
        // Formats PublishedFileId into the Steam Community file-details page address.
        return string.Format("http://steamcommunity.com/sharedfiles/filedetails/?id={0}", PublishedFileId);
    }

    public void SetPublishedFileID(ulong publishedFileId)
    {
        PublishedFileId = publishedFileId;
    }

    public ulong GetPublishedFileID()
    {
        return PublishedFileId;
    }

    public Texture2D GetPreviewImage()
    {
        return PreviewImage;
    }

    public virtual string[] GetAssetPaths()
    {
        // The base contributes no paths; overrides start from this empty array and add their own.
        List<string> files = new List<string>();
        
        return files.ToArray();
    }

    public abstract string GetExpectedExportPath(int buildTarget);


    public override string ToString()
    {
        // Guards against an unassigned manifest so ToString never dereferences null.
        if (AssetManifest == null)
        {
            return "null manifest";
        }

        return string.Format("{0} Records", AssetManifest.Records.Count);
    }


    public virtual void RebuildManifest()
    {

    }


    public virtual void Build()
    {
        // Implement this in subclasse
    }
}
