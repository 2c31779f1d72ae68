/*
 * Settings for a workshop mod, as opposed to a level. Pre-build and validation always succeed.
 * Packaging copies the asset manifest from the working directory and the built win64 mod file
 * named after the friendly name. It then renames that file to the published ID and adds the JSON
 * config and PNG preview. The build state is looked up through the item's expected export path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Modding/Mod Config")]
public class HurtworldModConfiguration : HurtworldBaseModConfiguration
{
    public List<string> CustomAttachmentPointTypes;
    public List<GameObject> UIWindows;
    public List<Object> ForceIncludes;

    public bool IgnoreCustomTypes;

    [NonSerialized]
    public string PathToSelfHack;

    /// <summary>
    /// Uses this class's GetMapBuildTime, which takes the path from GetExpectedExportPath rather
    /// than building one from a scene name.
    /// </summary>
    public override void UpdateBuildState()
    {
        string error;
        BuildState = GetMapBuildTime(this, out error);
        BuildStateMessage = error;
    }

    public override List<string> GetTags()
    {
        var tags = new List<string>();
        tags.Add("Mod");
        return tags;
    }

    public override bool OnPreBuild(out string error)
    {
        error = string.Empty;
        return true;
    }

    public override bool Validate(out string errors)
    {
        errors = string.Empty;
        return true;
    }

    public override void FillSteamUpdateHandle(UGCUpdateHandle_t handle)
    {
        // Mods carry their title as Steam metadata and, unlike levels, set no tags here.
        SteamUGC.SetItemMetadata(handle, GetTitle());
    }

    public static void MovePlatform(string modName, string targetDir, string platform, string id)
    {
        // E.g. friendly name "mymod" copies "<project>/mods/mymod.win64.mod" to
        // "<tempDir><id>.win64.mod"; File.Copy throws if the source is missing.
        var projectRoot = Application.dataPath + "/../mods/";
        var sourceMod = projectRoot + modName + "." + platform + ".mod";
        var targetMod = targetDir + id + "." + platform + ".mod";

        File.Copy(sourceMod, targetMod);
    }

    public override string PackageForSteamUpload()
    {
        var tempDir = Application.dataPath + "/../steamtemp/";

        if (Directory.Exists(tempDir))
        {
            Directory.Delete(tempDir, true);
        }
        Directory.CreateDirectory(tempDir);

        // The relative path resolves against the process working directory, and File.Copy throws
        // if the file is not there.
        File.Copy("assetmanifest.adb", tempDir + "assetmanifest.adb");

        var modName = GetFriendlyName();

        MovePlatform(modName, tempDir, "win64", PublishedFileId.ToString());

        PackageTranslations(tempDir);

        var json = JsonUtility.ToJson(this, true);
        File.WriteAllText(tempDir + "config.txt", json);

        if (PreviewImage != null)
        {
            var image = new Texture2D(PreviewImage.width, PreviewImage.height, TextureFormat.ARGB32, false);
            image.SetPixels(PreviewImage.GetPixels());
            var bytes = image.EncodeToPNG();
            File.WriteAllBytes(tempDir + "preview.png", bytes);
        }

        return Path.GetFullPath(tempDir);
    }

    private void PackageTranslations(string tempDir)
    {
    }

    public override string GetFileExtension()
    {
        return "mod";
    }

    public override string[] GetAssetPaths()
    {
        // Copies the base paths into a list so that more paths could be appended before returning.
        var paths = new List<string>(base.GetAssetPaths());

        return paths.ToArray();
    }

    public override string GetExpectedExportPath(int buildTarget)
    {
        return string.Empty;
    }

    public static DateTime? GetMapBuildTime(IHurtworldModConfiguration config, out string error)
    {
        // Takes the path from the config's own override, so it works for any
        // IHurtworldModConfiguration.
        var winMapPath = config.GetExpectedExportPath(19/*windows*/);
        error = string.Empty;

        var s = string.Empty;

        if (!File.Exists(winMapPath))
        {
            s = "win ";
        }


        if (s != string.Empty)
        {
            // Same check as the level version, but the message says "Item" rather than "Map".
            error = "Item not built for: " + s;
        }
        else
        {
            var lastWriteTime = File.GetLastWriteTime(winMapPath);
            return lastWriteTime;
        }

        return null;
    }
}
