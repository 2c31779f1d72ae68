/*
 * Settings for a workshop level built from a Unity scene. Validate checks fields in a fixed order
 * and returns at the first failure, with one message. PackageForSteamUpload recreates a steamtemp
 * folder next to the project. It copies the built win64 map under the published ID, then writes
 * this config as JSON and the preview as PNG. The build state comes from whether the built map
 * exists under maps/ and when it was last written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Modding/Level Configuration")]
public class HurtworldLevelWorkshopConfiguration : HurtworldBaseModConfiguration
{
    /// <summary>
    /// Derived from LevelScene in OnBeforeSerialize and hidden so it cannot be edited by hand.
    /// </summary>
    [HideInInspector]
    public string SceneName;


    public Object LevelScene;



    [NonSerialized]
    public string PathToSelfHack;

    public float ScaleDownOnBuildPercent = 1f;

    public override void FillSteamUpdateHandle(UGCUpdateHandle_t handle)
    {
        // Level items carry the scene name as Steam metadata, plus the tags from GetTags.
        SteamUGC.SetItemMetadata(handle, LevelScene.name);
        SteamUGC.SetItemTags(handle, GetTags());
    }

    public override string PackageForSteamUpload()
    {
        var tempDir = Application.dataPath + "/../steamtemp/";

        // The whole folder is deleted recursively and recreated so that no file from an earlier
        // packaging run is uploaded.
        if (Directory.Exists(tempDir))
        {
            Directory.Delete(tempDir, true);
        }
        Directory.CreateDirectory(tempDir);

        var mapName = LevelScene.name;

        // Only the win64 map is packaged, renamed to the published ID; e.g. ID 123 gives
        // "123.win64.map".
        MovePlatform(mapName, tempDir, "win64", PublishedFileId.ToString());

        // JsonUtility writes this object's serialized fields, pretty-printed, as the item config.
        var json = JsonUtility.ToJson(this, true);
        File.WriteAllText(tempDir + "config.txt", json);

        if (PreviewImage != null)
        {
            // The preview's pixels are copied into a new uncompressed ARGB32 texture, and that
            // copy is what gets encoded to PNG.
            var image = new Texture2D(PreviewImage.width, PreviewImage.height, TextureFormat.ARGB32, false);
            image.SetPixels(PreviewImage.GetPixels());
            var bytes = image.EncodeToPNG();
            File.WriteAllBytes(tempDir + "preview.png", bytes);
        }

        return Path.GetFullPath(tempDir);
    }

    public static void MovePlatform(string mapName, string targetDir, string platform, string id)
    {
        // E.g. mapName "island" and platform "win64" read "<project>/maps/island.win64.map".
        var projectRoot = Application.dataPath + "/../maps/";
        var mapDir = projectRoot + mapName + "." + platform + ".map";
        var targetMapName = targetDir + id + "." + platform + ".map";

        // File.Copy throws if the built map is missing; the target cannot already exist because
        // the caller has just recreated the folder.
        File.Copy(mapDir, targetMapName);
    }

    public override string GetFileExtension()
    {
        return "map";
    }

    public override string[] GetAssetPaths()
    {
        return base.GetAssetPaths();
    }

    public override string GetExpectedExportPath(int buildTarget)
    {
        throw new NotSupportedException();
    }

    public override void OnBeforeSerialize()
    {
        // Strips ".temp" from the scene name, so "island.temp" becomes "island"; with no scene the
        // name is empty.
        SceneName = LevelScene != null ? LevelScene.name.Replace(".temp", string.Empty) : string.Empty;
    }

    public override void UpdateBuildState()
    {
        string error;
        // BuildState is null, with a message, when the map has not been built.
        BuildState = GetMapBuildTime(this, out error);
        BuildStateMessage = error;
    }


    public override List<string> GetTags()
    {
        var tags = new List<string>();
        tags.Add("Level");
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

        if (string.IsNullOrEmpty(FriendlyName))
        {
            errors += "Friendly Name Is Blank\n";
            return false;
        }

        if (string.IsNullOrEmpty(Title))
        { 
            errors += "Title Name Is Blank\n";
            return false;
        }

        if (LevelScene == null)
        {
            errors += "No level scene selected\n";
            return false;
        }

        // Matches any character other than ASCII letters, digits and underscore; the name passes
        // only if removing such characters changes nothing, so "my map" fails.
        Regex rgx = new Regex("[^a-zA-Z0-9_]");

        if (FriendlyName != rgx.Replace(FriendlyName, string.Empty))
        {
            errors += "Friendly name contains invalid characters\n";
            return false;
        }

        // Compares the derived SceneName with its lower-case form, so "Island" is rejected.
        if (SceneName != SceneName.ToLower())
        {
            errors += "Scene name must be lower case.\n";
            return false;
        }

        if (PreviewImage == null)
        {
            errors += "No preview image selected";
            return false;
        }

        return true;
    }

    public static DateTime? GetMapBuildTime(HurtworldLevelWorkshopConfiguration config, out string error)
    {
        // Expects LevelScene to be assigned; the map path is built from its name.
        var mapName = config.LevelScene.name;
        var platformPath = Application.dataPath + "/../maps/";
        var winMapPath = platformPath + mapName + ".win64.map";
        error = string.Empty;

        var s = string.Empty;

        // s collects the platforms with no built map; only win64 is checked.
        if (!File.Exists(winMapPath))
        {
            s = "win ";
        }


        if (s != string.Empty)
        {
            error = "Map not built for: " + s;
        }
        else
        {
            var lastWriteTime = File.GetLastWriteTime(winMapPath);
            return lastWriteTime;
        }

        return null;
    }
}
