/*
 * Plain data holders for collider chunks. Each chunk keeps its mesh entries, vertex and triangle
 * totals, grid position, layer and a MeshCollider reference. Each mesh entry records its own chunk
 * index and transform.
 */
using System.Collections.Generic;
using System.Diagnostics;

using SimpleJSON;

using Debug = UnityEngine.Debug;

public class OriginalColliderChunk
{
    public List<OriginalColliderMeshData> ColliderData;
    public uint VertCount;
    public uint TriCount;

    public int ChunkIndex;

    public UnityEngine.MeshCollider MeshCollider;

    public GridPos3 GridPos;

    public bool IsInitialized;
    public int Layer;
}

public class OriginalColliderMeshData
{
    public ConstructionMesh Mesh;
    public AttachmentData AttachmentData;
    public UnityEngine.Matrix4x4 Transform;
    public int ChunkIndex;
    public GridPos3 GridPos;
    public int Layer;
}
