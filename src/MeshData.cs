/*
 * Accumulates vertex data from mesh attachments into parallel per-vertex lists and per-material
 * triangle lists, then writes the result into a Unity Mesh. AddStaticConfig appends one
 * attachment, merging its triangles into the submesh of its material and shifting indices past the
 * vertices already present; AddSkinnedConfig also appends bone weights. WriteToStaticMesh or
 * WriteToSkinnedMesh then copies everything out, and Clear empties the lists while keeping their
 * capacity and submesh lists for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using Frankfort.Threading;

public class MeshData
{
    public List<Vector3> Verts;
    public List<Vector3> Normals;
    /// <summary>
    /// One index list per submesh; list i holds the triangles drawn with Materials[i], and there
    /// can be more lists than materials because lists are preallocated.
    /// </summary>
    public List<List<int>> Triangles;
    public List<Vector2> UVs;
    public List<Vector4> Tangents;
    /// <summary>
    /// Each AddStaticConfig grows this by the attachment's vertex count, as it grows Verts, so UV
    /// channel 3 lines up with the vertices.
    /// </summary>
    public List<Vector2> CustomUVs;
    public List<Material> Materials;
    public List<BoneWeight> BoneWeights;

    public RenderReferenceBase JobConsumer;

    public MeshData(int vertPreAlloc, int submeshPreAlloc)
    {
        this.Verts = new List<Vector3>(vertPreAlloc);
        this.Normals = new List<Vector3>(vertPreAlloc);
        this.UVs = new List<Vector2>(vertPreAlloc);
        this.Tangents = new List<Vector4>(vertPreAlloc);
        this.CustomUVs = new List<Vector2>(vertPreAlloc);
        this.BoneWeights = new List<BoneWeight>(vertPreAlloc);
        this.Materials = new List<Material>(submeshPreAlloc);
        this.Triangles = new List<List<int>>(submeshPreAlloc);

        for (int i = 0; i < submeshPreAlloc; i++)
        {
            this.Triangles.Add(new List<int>(vertPreAlloc));
        }
    }

    public void Clear()
    {
        this.Verts.Clear();
        this.Normals.Clear();
        this.UVs.Clear();
        this.Tangents.Clear();
        this.CustomUVs.Clear();
        this.Materials.Clear();
        this.BoneWeights.Clear();

        // The submesh lists are emptied but kept, so Triangles.Count stays at its preallocated
        // size.
        for (int i = 0; i < this.Triangles.Count; i++)
        {
            this.Triangles[i].Clear();
        }
    }

    public void AllocateCapacity(int vertCapacity, int subMeshCapacity)
    {
        // Capacities only grow; the per-vertex lists are resized together, and only when Verts is
        // too small.
        if (Verts.Capacity < vertCapacity)
        {
            this.Verts.Capacity = vertCapacity;
            this.Normals.Capacity = vertCapacity;
            this.UVs.Capacity = vertCapacity;
            this.Tangents.Capacity = vertCapacity;
            this.CustomUVs.Capacity = vertCapacity;
            this.BoneWeights.Capacity = vertCapacity;
        }

        if (this.Triangles.Capacity < subMeshCapacity)
        {
            this.Triangles.Capacity = subMeshCapacity;
            //     add new subMeshes
            int newSubMeshes = subMeshCapacity - Triangles.Count;
            // Lists are added until there are subMeshCapacity submeshes in total. Example: 2
            // existing lists and a capacity of 5 add 3.
            for (int i = 0; i < newSubMeshes; i++)
            {
                this.Triangles.Add(new List<int>(vertCapacity));
            }
            this.Materials.Capacity = subMeshCapacity;
        }
    }

    public void WriteToStaticMesh(Mesh mesh)
    {
        // Clearing first drops the old triangles so the new vertex list can have a different
        // length.
        mesh.Clear();
        mesh.SetVertices(Verts);
        mesh.SetUVs(0, UVs);
        mesh.SetUVs(3, CustomUVs);
        mesh.SetNormals(Normals);
        mesh.SetTangents(Tangents);

        // The submesh count follows Materials, not Triangles, so extra preallocated lists are not
        // written.
        mesh.subMeshCount = Materials.Count;
        for (int i = 0; i < Materials.Count; i++)
        {
            mesh.SetTriangles(Triangles[i], i);
        }

        mesh.RecalculateBounds();
    }

    public void WriteToSkinnedMesh(Mesh mesh)
    {
        WriteToStaticMesh(mesh);
        // BoneWeights needs one entry per vertex, and only AddSkinnedConfig appends to it.
        mesh.boneWeights = BoneWeights.ToArray();
    }

    public void AddStaticConfig(SkinnedMeshAttachmentConfiguration config, ELODState LODLevel, int maskIndex, List<Vector2> customUVOverrides = null)
    {
        // Taken before anything is appended, so the attachment's first vertex sits at this index.
        // Example: with 100 vertices present, its triangle 0,1,2 has to refer to 100,101,102.
        int vertOffset = Verts.Count;

        MeshAttachment attachment = config.GetAttachmentForLOD(LODLevel);

        if (attachment == null)
        {
            // The error is posted to the main thread through Loom, where the consumer's game
            // object and name are read.
            Loom.DispatchToMainThread(() => Debug.LogError(string.Format("got null attachment for config {0} at lod {1}, consumer was {2}", config.name, LODLevel, JobConsumer.GetGameObject().name), JobConsumer.GetGameObject()));
            return;
        }

        Verts.AddRange(attachment.Verts);
        UVs.AddRange(attachment.UVs);

        // if we have a valid custom uv override (i.e. dont have to resize overrides or default to 0s)
        if (customUVOverrides != null)
        {
            // The caller's override list is resized in place to the attachment's vertex count
            // before being appended.
            if (customUVOverrides.Count != attachment.Verts.Length)
            {
                ResizeOverrides(customUVOverrides, attachment.Verts.Length);
            }
            // add the custom UV override
            CustomUVs.AddRange(customUVOverrides);
        }
        else if (attachment.CustomisationUVs != null && attachment.CustomisationUVs.Length == attachment.Verts.Length)
        {
            // add the attachments custom UVs
            CustomUVs.AddRange(attachment.CustomisationUVs);
        }
        else
        {
            // create placeholders
            CustomUVs.AddRange(new Vector2[attachment.Verts.Length]);
        }

        Normals.AddRange(attachment.Normals);
        Tangents.AddRange(attachment.Tangents);

        Material material = config.GetMaterial(maskIndex);
        // Each distinct material gets one slot, and its index is the submesh the triangles go
        // into.
        if (!Materials.Contains(material))
        {
            Materials.Add(material);
        }
        int currentMaterialIndex = Materials.IndexOf(material);

        // A submesh list is added only when no preallocated list exists for this material index.
        if (Triangles.Count - 1 < currentMaterialIndex)
        {
            Triangles.Add(new List<int>(Verts.Capacity));
        }
        // tristOffset marks where this attachment's indices begin in the submesh and is passed
        // with vertOffset; at vertOffset 0 the indices are already right and no shift is made.
        int tristOffset = Triangles[currentMaterialIndex].Count;
        Triangles[currentMaterialIndex].AddRange(attachment.Triangles);
        if (vertOffset > 0)
        {
            MeshCombiner.OffsetTriangles(Triangles[currentMaterialIndex], vertOffset, tristOffset);
        }
    }

    public void AddSkinnedConfig(SkinnedMeshAttachmentConfiguration config, ELODState LODLevel, int maskIndex, List<Vector2> customUVOverrides = null)
    {
        // Vertices, UVs, materials and triangles come from AddStaticConfig; only bone weights are
        // added here.
        AddStaticConfig(config, LODLevel, maskIndex, customUVOverrides);

        SkinnedMeshAttachment attachment = config.GetAttachmentForLOD(LODLevel) as SkinnedMeshAttachment;
        if (attachment == null)
        {
            Loom.DispatchToMainThread(() => Debug.LogError(string.Format("got null attachment for config {0} at lod {1}, consumer was {2}", config.name, LODLevel, JobConsumer.GetGameObject().name), JobConsumer.GetGameObject()));
            return;
        }

        BoneWeights.AddRange(attachment.BoneWeights);
    }

    // overrides and verts must line up, so pad or trim the overrides to the given size
    static void ResizeOverrides(List<Vector2> overrides, int size)
    {
        Vector2 default_value = Vector2.zero;

        // Padding repeats the first override. Example: [a, b, c] resized to 5 becomes [a, b, c, a,
        // a], resized to 2 becomes [b, c]; an empty list pads with zero vectors.
        if (overrides.Count > 0)
        {
            default_value = overrides[0];
        }
        else
        {
            Debug.LogWarning("trying to resize overrides but count was 0, defaulting to v2.zero");
        }

        // if new size is greater than current overrides
        if (size > overrides.Count)
        {
            // add remaining overrides with default_value
            int missing = size - overrides.Count;
            for (int i = 0; i < missing; i++)
            {
                overrides.Add(default_value);
            }
        }
        // if new size is less than current overrides
        else if (size < overrides.Count)
        {
            // remove the ones at the start
            int excess = overrides.Count - size;
            overrides.RemoveRange(0, excess);
        }
    }
}
