/*
 * An obsolete data asset that pairs an AudioClip with a looping flag and a volume.
 */
using System;
using UnityEngine;

[Obsolete]
[HurtDBPublish]
[SDKScript]
public class HurtAudioClip : HurtDataBaseScriptableObject
{
    public AudioClip Clip;
    public bool Looping;
    public float Volume = 1;
}
