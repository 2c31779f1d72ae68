/*
 * ScriptableObject base that gives HGuid a fresh GUID whenever it is enabled without one.
 */
using System;
using UnityEngine;

public abstract class HurtworldAsset : ScriptableObject
{
    public HGuid HGuid;

    public void OnEnable()
    {
        if (!HGuid.HasValue())
        {
            HGuid = (HGuid)Guid.NewGuid();
        }
    }
}
