/*
 * Serializable bone record: parent index (defaulting to -1), name, name hash, bind-pose matrix.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class Bone 
{
    public int ParentIndex = -1;
    public string Name;
    public Matrix4x4 Bindpose;
    public uint NameHash;
}
