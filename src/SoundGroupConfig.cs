/*
 * Clip set for one sound group type, with a volume multiplier that defaults to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundGroupConfig
{
    public ESoundGroupType SoundType;
    public AudioClip[] Sounds;
    public float VolumeMultiplier = 1.0f;
}
