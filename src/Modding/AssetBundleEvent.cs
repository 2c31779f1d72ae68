using UnityEngine;

namespace Modding
{
    /// <summary>
    /// Called with a mod's bundle once it has loaded; returns the build number the bundle
    /// declares (0 where none applies).
    /// </summary>
    public delegate ushort AssetBundleEvent(AssetBundle assetBundle);
}
