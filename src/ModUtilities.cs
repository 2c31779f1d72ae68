/*
 * Builds file paths to the shared bundle folder and the map and mod bundles in it for the running
 * player platform. The platform suffix is always win64.
 */
using UnityEngine;
using System.IO;
using DateTime = System.DateTime;
using System;

[SDKScript(Full=true)]
public static class ModUtilities
{


    public static string GetPlatformString()
    {
        return "win64";
    }

    public static string GetMapPath(string levelName)
    {
        return ModUtilities.GetSharedBundlePath() + "/maps/" + levelName + "." + GetPlatformString() + ".map";
    }

    public static string GetModPath(string modName)
    {
        bool lofiMods = false;

        // Case-insensitive check: only "baseart" can switch to a low-fidelity bundle, on headless
        // builds or in low-RAM mode; e.g. "BaseArt" gives ".../mods/BaseArt_lofi.win64.mod".
        if (modName.ToLower() == "baseart")
        {
            if (GameManager.Instance.HeadlessBuild || OptionsManager.Instance.CurrentOptions.LowRamMode)
            {
                lofiMods = true;
            }
        }

        return ModUtilities.GetSharedBundlePath() + "/mods/" + modName + (lofiMods ? "_lofi" : string.Empty) + "." + GetPlatformString() + ".mod";
    }

    public static string GetSharedBundlePath()
    {
        // On Windows and Linux the shared_bundles folder sits next to the data folder.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            return Application.dataPath + "/../shared_bundles";
        }

        // On macOS the data path lies inside the app bundle's Contents folder, so one more ".."
        // reaches the folder that holds the app.
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            return Application.dataPath + "/../../shared_bundles";
        }

        if (Application.platform == RuntimePlatform.LinuxPlayer)
        {
            return Application.dataPath + "/../shared_bundles";
        }

        // Any other platform, including the editor, throws.
        throw new Exception("Platform not supported");
    }

    public static void DoDelete(string path)
    {
        // A missing file only logs a warning and returns, rather than throwing.
        if (!File.Exists(path))
        {
            Debug.LogWarning(string.Format("Attempted to delete file at {0} but it didn't exist!", path));
            return;
        }

        File.Delete(path);
    }
}
