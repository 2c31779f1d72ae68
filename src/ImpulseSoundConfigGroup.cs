/*
 * Defines a sound config that picks a random clip from Clips on every play, and a serializable
 * clip list with distance and volume fields. On a headless build, both destroy their clips once
 * proxy resolution completes.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Sound/Group Config Basic")]
public class ImpulseSoundConfigGroup : ImpulseSoundConfig, IPostProxyResolutionCallback
{
    public AudioClip[] Clips;

    /// <summary>
    /// The squared camera distance is ignored, so any clip may be chosen at any range.
    /// </summary>
    public override AudioClip GetClip(float distanceFromCameraSquared)
    {
        return Clips.Random();
    }

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            for (int i = 0; i < Clips.Length; i++)
            {
                Clips[i].TryDestroyImmediate();
            }
        }
    }
}

[System.Serializable]
public class ImpulseSoundConfigGroupData : IPostProxyResolutionCallback
{
    public float MinDistance;
    public float VolumeModifier;
    public System.Collections.Generic.List<AudioClip> Clips;

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            for (int i = 0; i < Clips.Count; i++)
            {
                Clips[i].TryDestroyImmediate();
            }
        }
    }
}
