/*
 * Serializable per-structure settings holding an armor value and a volume scale that defaults to
 * 1.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
[SDKScript]
public class StructureProperties
{
    public float Armor;

    public float VolumeScale = 1;
}
