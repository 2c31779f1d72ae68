/*
 * A sound config that ignores distance and returns a random clip from the chosen sound group
 * through AudioClipManager.
 */
using UnityEngine;

[SDKScript, CreateAssetMenu(menuName = "Assets/Sound/Legacy Sound Config")]
public class ImpulseSoundConfigLegacy : ImpulseSoundConfig
{
    public ESoundGroupType SoundGroup;

    public override AudioClip GetClip(float distanceFromCameraSquared)
    {
        return Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(SoundGroup);
    }
}
