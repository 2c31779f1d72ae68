/*
 * Tracks a set of skinned attachment configurations, each with its own extra data, plus lookup
 * tables for pixel-index and UV overrides. The DirtyMesh flag is raised whenever the set of
 * configurations actually changes, which tells a consumer that the mesh needs rebuilding. Clear
 * empties every table and lowers the flag.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(true)]
public class MeshOutputGroup
{
    public Dictionary<SkinnedMeshAttachmentConfiguration, ExtraMeshAttachmentData> Attachments;
    public Dictionary<SkinnedMeshAttachmentConfiguration, List<Vector2>> CustomUVOverrideLookup;
    public bool DirtyMesh;
    public Dictionary<SkinnedMeshAttachmentConfiguration, int> PixelIndexOverrides;

    public MeshOutputGroup()
    {
        Attachments = new Dictionary<SkinnedMeshAttachmentConfiguration, ExtraMeshAttachmentData>();
        PixelIndexOverrides = new Dictionary<SkinnedMeshAttachmentConfiguration, int>();
        CustomUVOverrideLookup = new Dictionary<SkinnedMeshAttachmentConfiguration, List<Vector2>>();
    }

    /// <summary>
    /// Adding a configuration that is already present does nothing: DirtyMesh is left as it was and
    /// the newly built data object goes unused.
    /// </summary>
    public void AddAttachment(SkinnedMeshAttachmentConfiguration config)
    {
        ExtraMeshAttachmentData data = new ExtraMeshAttachmentData();
        if (Attachments.ContainsKey(config))
        {
            return;
        }

        Attachments.Add(config, data);
        DirtyMesh = true;
    }

    /// <summary>
    /// Marks the mesh dirty only when the configuration was actually present.
    /// </summary>
    public void RemoveAttachment(SkinnedMeshAttachmentConfiguration config)
    {
        if (Attachments.Remove(config))
        {
            DirtyMesh = true;
        }
    }

    public void Clear()
    {
        PixelIndexOverrides.Clear();
        CustomUVOverrideLookup.Clear();
        Attachments.Clear();
        DirtyMesh = false;
    }
}
