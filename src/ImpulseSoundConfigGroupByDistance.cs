/*
 * Sets up a pooled AudioSource for a one-shot sound and picks its clip and volume from the first
 * distance group the listener has reached. It uses the falloff profile when one is set, and a
 * fixed spread and range otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Sound/Group Config By Dist")]
public class ImpulseSoundConfigGroupByDistance : ImpulseSoundConfig
{
    /// <summary>
    /// Groups are checked in list order and the first one whose MinDistance, squared to match
    /// sqrDistance, has been reached wins. With groups at 100 and 10 and a distance of 50 (2500),
    /// the first is skipped and the second is used. If no group matches, the clip is left as it was
    /// and the volume stays at VolumeMultiplier.
    /// </summary>
    public List<ImpulseSoundConfigGroupData> Groups = new List<ImpulseSoundConfigGroupData>();

    public override void SetupSource(AudioSource source, float sqrDistance)
    {
        source.playOnAwake = false;
        source.loop = false;
        source.dopplerLevel = 0f;
        source.volume = this.VolumeMultiplier;
        source.priority = this.Priority;

        if (this.FalloffProfile != null)
        {
            this.FalloffProfile.InitSource(source);
        }
        else
        {
            source.spread = 30f;
            source.maxDistance = 500f;
            source.minDistance = 1f;
        }

        foreach (ImpulseSoundConfigGroupData group in this.Groups)
        {
            if ((group.MinDistance * group.MinDistance) <= sqrDistance)
            {
                source.clip = group.Clips.Random<AudioClip>();
                source.volume = group.VolumeModifier * this.VolumeMultiplier;
                break;
            }
        }
    }
}
