/*
 * Serializable attachment point whose type is stored as a string key and exposed as a numeric id
 * through AttachmentPointTypeManager.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
[Serializable]
public struct AttachmentPoint
{
    public Vector3 Position;
    public Quaternion Rotation;
    public byte Weight;
    public bool RotationAgnostic;

    /// <summary>
    /// A null or empty key reads back as the Disabled id.
    /// </summary>
    public ushort Type
    {
        get
        {
            return AttachmentPointTypeManager.Get(this.TypeKey);
        }
        set
        {
            TypeKey = AttachmentPointTypeManager.Get(value);
        }
    }

    public string TypeKey;

    public override string ToString()
    {
        return string.Format("AttachmentPoint: {0}", AttachmentPointTypeManager.Get(this.Type));
    }
}
