using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[System.Serializable]
[SDKScript(Full = true)]
public class ItemDisplayData : IPostProxyResolutionCallback
{
    public Vector3 Position;

    public Quaternion Rotation;

    public Mesh RenderMesh;

    public Material[] Materials = new Material[0];

    public Texture2D Lookup;

    /// <summary>
    /// Defaults to unit scale.
    /// </summary>
    public Vector3 Scale = Vector3.one;

    [AllowDerived]
    public List<ColliderBuilder> ColliderBuilders = new List<ColliderBuilder>();

    /// <summary>
    /// Only acts on headless builds: otherwise it returns at once, leaving the materials and Lookup
    /// texture in place; on a headless build it destroys them.
    /// </summary>
    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild == false)
        {
            return;
        }
        
        for (int i = 0; i < Materials.Length; i++)
        {
            Materials[i].TryDestroyImmediate();
            // Clearing each slot keeps the array length but leaves no destroyed material
            // referenced.
            Materials[i] = null;
        }

        Lookup.TryDestroyImmediate();
    }
}
