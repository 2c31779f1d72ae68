/*
 * Impact, mined and destroy clips for one material; Copy makes it reuse CopyFromMaterial's clips
 * instead.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialSoundConfig
{
    public EMaterialType Material;

    public AudioClip[] ImpactSounds;
    public AudioClip[] ImpactSoundMined;
    public AudioClip[] DestroySounds;

    public bool Copy;
    public EMaterialType CopyFromMaterial;
}
