/*
 * Merges the collision meshes of a structure's attachments into shared MeshCollider chunks,
 * grouped first by layer and then by GridPos3 cell, with each cell holding a list of chunks that
 * grows once earlier chunks reach the vertex limit. AttachAttachment and RemoveAttachment edit a
 * chunk's ColliderData and counters, mark the chunk dirty, then call RebuildDirtyMeshes. That
 * method creates collider objects for new chunks, disposes chunks left empty, and recombines each
 * dirty chunk's meshes into its shared mesh. Batch mode defers rebuilding until
 * SetBatchMode(false) or a forced rebuild. On the server a non-forced rebuild also resizes the
 * NavMeshObstacle to the combined collider bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

[SDKScriptAttribute(Exclude = true)]
public class StructureManagerCollider : HurtMonoBehavior, IStructureComponent, IStructureCollider
{
    /// <summary>
    /// Bounds from the last navmesh update, kept so an unchanged result does not re-carve the
    /// obstacle.
    /// </summary>
    private Bounds _buildingBounds;
    public Action<OriginalColliderChunk> OnColliderChunkDisposed;
    public Action<OriginalColliderChunk> OnColliderChunkCreated;
    protected List<MeshCollider> Colliders;
    private bool _isBatchMode;
    /// <summary>
    /// Chunks changed since the last rebuild; a chunk is added once per mesh touched, so duplicates
    /// are expected here.
    /// </summary>
    private readonly List<OriginalColliderChunk> _dirtyColliderChunks;
    private Dictionary<int, GridColliderChunkMap> _colliderChunkMapping;
    public NavMeshObstacle Cut;
    /// <summary>
    /// Sum of TriCount over every chunk, returned by GetRenderCost and recomputed on each rebuild.
    /// </summary>
    private uint _renderCostCache;
    private const float GridYScale = 3f;
    /// <summary>
    /// The check happens before a mesh is added, so a chunk can overshoot by one mesh: 4900
    /// vertices plus a 300-vertex mesh gives 5200, and only the next mesh goes to a new chunk.
    /// </summary>
    private const int ChunkMaxVerts = 5000;
    private const int ChunkSize = 20;

    private StructureManagerCollider()
    {
        _colliderChunkMapping = new Dictionary<int, GridColliderChunkMap>();
        _dirtyColliderChunks = new List<OriginalColliderChunk>();
        Colliders = new List<MeshCollider>();
    }

    /// <summary>
    /// Clears all bookkeeping without destroying any existing collider objects or meshes.
    /// </summary>
    protected void NetworkStart()
    {
        _colliderChunkMapping.Clear();
        _dirtyColliderChunks.Clear();
        _isBatchMode = false;
        _buildingBounds = new Bounds();
        Colliders.Clear();
    }

    private void UpdateNavmesh()
    {
        Bounds originalBounds = _buildingBounds;
        _buildingBounds = UpdateBounds();
        // Bounds equality compares center and extents, so the obstacle is only touched when the
        // colliders' total extent actually moved or grew.
        if (originalBounds == _buildingBounds) return;
        Cut.carving = true;
        Cut.size = _buildingBounds.size;
        // The obstacle center is set as an offset from this object's position rather than as a
        // world point.
        Cut.center = _buildingBounds.center - transform.position;
    }

    private Bounds UpdateBounds()
    {
        // With no colliders the result is a zero-size bounds at the origin, which differs from any
        // real bounds and so still triggers a carve update.
        if (Colliders.Count == 0) return new Bounds();
        Bounds bounds = Colliders[0].bounds;
        for (int i = 1; i < Colliders.Count; i++)
        {
            bounds.Encapsulate(Colliders[i].bounds);
        }
        // Expand grows the size, so each side moves out by half: 2 on X and Z, 5 on Y; a 10x3x10
        // box becomes 14x13x14.
        bounds.Expand(new Vector3(4f, 10f, 4f));
        return bounds;
    }

    public void RebuildDirtyMeshes(bool force = false)
    {
        if (_isBatchMode && !force) return;
        // Distinct collapses the repeated entries so each chunk is combined once per rebuild.
        List<OriginalColliderChunk> distinctDirtyColliderChunks = _dirtyColliderChunks.Distinct().ToList();
        for (int i = distinctDirtyColliderChunks.Count - 1; i >= 0; i--)
        {
            OriginalColliderChunk colliderChunk = distinctDirtyColliderChunks[i];
            // Chunks made by GetColliderChunk have no MeshCollider until this point.
            if (!colliderChunk.IsInitialized) InitializeColliderChunk(colliderChunk);
            // A chunk emptied by RemoveAttachment is destroyed here instead of being combined into
            // an empty mesh.
            if (colliderChunk.ColliderData.Count == 0)
            {
                DisposeColliderChunk(colliderChunk);
                continue;
            }
            List<OriginalColliderMeshData> colliderDataList = colliderChunk.ColliderData;
            MeshCollider meshCollider = colliderChunk.MeshCollider;
            CombineInstance[] combineInstances = new CombineInstance[colliderDataList.Count];
            for (int j = 0; j < combineInstances.Length; j++)
            {
                OriginalColliderMeshData mcaData = colliderDataList[j];
                combineInstances[j].mesh = mcaData.Mesh.Mesh;
                combineInstances[j].transform = mcaData.Transform;
            }
            // Submeshes are merged and each mesh is placed by the matrix stored in
            // AttachAttachment; the order follows ColliderData, which GetAttachmentDataFromTri
            // depends on.
            meshCollider.sharedMesh.CombineMeshes(combineInstances, true, true);
            Mesh combinedMesh = meshCollider.sharedMesh;
            // The shared mesh is cleared and set again so the MeshCollider picks up the changed
            // geometry.
            meshCollider.sharedMesh = null;
            meshCollider.sharedMesh = combinedMesh;
        }
        RecalculateComplexityCache();
        // Forced rebuilds skip the navmesh update even on the server.
        if (uLink.Network.isServer && !force) UpdateNavmesh();
        _dirtyColliderChunks.Clear();
    }

    private void RecalculateComplexityCache()
    {
        _renderCostCache = 0;
        foreach (KeyValuePair<int, GridColliderChunkMap> scm in _colliderChunkMapping)
        {
            GridColliderChunkMap chunkMap = scm.Value;
            foreach (KeyValuePair<GridPos3, List<OriginalColliderChunk>> kvp in chunkMap)
            {
                List<OriginalColliderChunk> colliderChunkList = kvp.Value;
                for (int j = 0; j < colliderChunkList.Count; j++)
                {
                    _renderCostCache += colliderChunkList[j].TriCount;
                }
            }
        }
    }

    private void DisposeColliderChunk(OriginalColliderChunk colliderChunk)
    {
        if (OnColliderChunkDisposed != null) OnColliderChunkDisposed(colliderChunk);
        foreach (KeyValuePair<int, GridColliderChunkMap> scm in _colliderChunkMapping)
        {
            foreach (KeyValuePair<GridPos3, List<OriginalColliderChunk>> kvp in scm.Value)
            {
                kvp.Value.Remove(colliderChunk);
            }
        }
        _dirtyColliderChunks.Remove(colliderChunk);
        Colliders.Remove(colliderChunk.MeshCollider);
        Destroy(colliderChunk.MeshCollider.sharedMesh);
        Destroy(colliderChunk.MeshCollider.gameObject);
    }

    /// <summary>
    /// The new child sits at this object's local origin, matching the meshes baked relative to this
    /// object's position. It is named from grid position, chunk index and layer, and its layer is
    /// set so the combined collider collides on the attachment's layer.
    /// </summary>
    private void InitializeColliderChunk(OriginalColliderChunk colliderGroup)
    {
        GameObject collideObject =
            new GameObject(string.Format("MeshColliderGroup_{0}_{1}_{2}", colliderGroup.GridPos, colliderGroup.ChunkIndex,
                colliderGroup.Layer));
        collideObject.transform.SetParent(transform);
        collideObject.transform.localPosition = Vector3.zero;
        collideObject.gameObject.layer = colliderGroup.Layer;
        MeshCollider meshCollider = collideObject.AddComponent<MeshCollider>();
        meshCollider.sharedMesh = new Mesh();
        colliderGroup.MeshCollider = meshCollider;
        Colliders.Add(meshCollider);
        colliderGroup.IsInitialized = true;
        if (OnColliderChunkCreated != null) OnColliderChunkCreated(colliderGroup);
    }

    private static GridPos3 GetGridPos(Vector3 position)
    {
        return new GridPos3(position, ChunkSize, new Vector3(1, GridYScale, 1));
    }

    /// <summary>
    /// Creates the layer map and the cell list on first use. Searching from the end returns the
    /// newest chunk still under ChunkMaxVerts; otherwise a new chunk is appended with ChunkIndex
    /// equal to its list slot. The new chunk stays uninitialized until RebuildDirtyMeshes.
    /// </summary>
    private OriginalColliderChunk GetColliderChunk(Vector3 position, int layer)
    {
        GridPos3 gridPos = GetGridPos(position);
        GridColliderChunkMap chunkMap;
        if (!_colliderChunkMapping.TryGetValue(layer, out chunkMap))
        {
            chunkMap = new GridColliderChunkMap();
            _colliderChunkMapping[layer] = chunkMap;
        }
        List<OriginalColliderChunk> colliderChunkList;
        if (!chunkMap.TryGetValue(gridPos, out colliderChunkList))
        {
            chunkMap[gridPos] = new List<OriginalColliderChunk>();
            colliderChunkList = chunkMap[gridPos];
        }
        for (int i = colliderChunkList.Count - 1; i >= 0; i--)
        {
            OriginalColliderChunk colliderChunk = colliderChunkList[i];
            if (colliderChunk.VertCount >= ChunkMaxVerts) continue;
            return colliderChunk;
        }
        OriginalColliderChunk newColliderChunk = new OriginalColliderChunk
        {
            ColliderData = new List<OriginalColliderMeshData>(),
            ChunkIndex = colliderChunkList.Count,
            GridPos = gridPos,
            Layer = layer
        };
        colliderChunkList.Add(newColliderChunk);
        return newColliderChunk;
    }

    public uint GetRenderCost()
    {
        return _renderCostCache;
    }

    /// <summary>
    /// Only chunks on layer 22 are searched. Within the chunk owning the collider, mesh triangle
    /// counts are summed in ColliderData order and the first mesh whose running total exceeds
    /// triIndex wins: with meshes of 12, 8 and 20 triangles, triIndex 15 passes the first (12) and
    /// returns the second (20 &gt; 15).
    /// </summary>
    public AttachmentData GetAttachmentDataFromTri(MeshCollider meshCollider, int triIndex)
    {
        GridColliderChunkMap chunkMap;
        if (!_colliderChunkMapping.TryGetValue(22, out chunkMap))
        {
            Debug.LogWarning("This is weird? Should this ever happen?");
            return null;
        }
        foreach (KeyValuePair<GridPos3, List<OriginalColliderChunk>> kvp in chunkMap)
        {
            List<OriginalColliderChunk> colliderChunkList = kvp.Value;
            for (int i = 0; i < colliderChunkList.Count; i++)
            {
                OriginalColliderChunk colliderChunk = colliderChunkList[i];
                if (colliderChunk.MeshCollider != meshCollider) continue;
                uint newTriIndex = 0;
                for (int j = 0; j < colliderChunk.ColliderData.Count; j++)
                {
                    OriginalColliderMeshData colliderMeshData = colliderChunk.ColliderData[j];
                    newTriIndex += colliderMeshData.Mesh.TriCount;
                    if (newTriIndex <= triIndex) continue;
                    return colliderMeshData.AttachmentData;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys the combined meshes but not their child objects, then forgets every chunk.
    /// </summary>
    public void OnNetDestroy()
    {
        _isBatchMode = true;
        foreach (KeyValuePair<int, GridColliderChunkMap> scm in _colliderChunkMapping)
        {
            foreach (KeyValuePair<GridPos3, List<OriginalColliderChunk>> kvp in scm.Value)
            {
                List<OriginalColliderChunk> colliderChunkList = kvp.Value;
                for (int i = 0; i < colliderChunkList.Count; i++)
                {
                    OriginalColliderChunk colliderChunk = colliderChunkList[i];
                    if (colliderChunk.MeshCollider == null || colliderChunk.MeshCollider.sharedMesh == null) continue;
                    Destroy(colliderChunk.MeshCollider.sharedMesh);
                }
            }
        }
        _colliderChunkMapping.Clear();
        _isBatchMode = false;
        if (Cut != null) Cut.carving = false;
    }

    /// <summary>
    /// Each mesh entry recorded on the attachment is removed from whichever chunk in its cell still
    /// holds it. The dictionary indexer throws if the entry's layer has no map.
    /// </summary>
    public void RemoveAttachment(AttachmentData attachmentData)
    {
        for (int i = 0; i < attachmentData.MeshColliderAttachments.Count; i++)
        {
            OriginalColliderMeshData colliderMeshData = attachmentData.MeshColliderAttachments[i];
            GridColliderChunkMap chunkMap = _colliderChunkMapping[colliderMeshData.Layer];
            List<OriginalColliderChunk> colliderChunkList;
            if (!chunkMap.TryGetValue(colliderMeshData.GridPos, out colliderChunkList))
            {
                Debug.LogError("Failed to get collider at GridPos " + colliderMeshData.GridPos);
                continue;
            }
            // The chunk is found by the data it holds, since list slots shift when chunks are disposed.
            OriginalColliderChunk colliderGroup = colliderChunkList.Find(c => c.ColliderData.Contains(colliderMeshData));
            if (colliderGroup == null || !colliderGroup.ColliderData.Remove(colliderMeshData))
            {
                Debug.Log("Failed to remove collider at " + colliderMeshData.GridPos + ", " + colliderMeshData.ChunkIndex);
                continue;
            }
            // Counters drop by the mesh's own totals, so a chunk can fall back under ChunkMaxVerts
            // and receive new meshes again.
            colliderGroup.TriCount -= colliderMeshData.Mesh.TriCount;
            colliderGroup.VertCount -= colliderMeshData.Mesh.VertexCount;
            _dirtyColliderChunks.Add(colliderGroup);
        }
        RebuildDirtyMeshes();
    }

    /// <summary>
    /// Every collider of the attachment is placed by the attachment's ObjectPosition, so all of
    /// them share one grid cell, while each one picks its layer from its own game object.
    /// </summary>
    public void AttachAttachment(AttachmentData attachmentData, StaticConstructionAttachment constructionAttachment)
    {
        MeshCollider[] meshColliders = constructionAttachment.MeshColliders;
        for (int i = 0; i < meshColliders.Length; i++)
        {
            OriginalColliderChunk colliderChunk = GetColliderChunk(attachmentData.ObjectPosition, meshColliders[i].gameObject.layer);
            Mesh mesh = meshColliders[i].sharedMesh;
            // A missing mesh is logged but the entry is still added.
            if (mesh == null) Debug.LogError("Missing mesh on ConstructionAttachment " + meshColliders[i].name, meshColliders[i]);
            // The collider's world transform shifted by minus this object's position, so vertices
            // end up relative to this object's position with no parent rotation or scale removed.
            Matrix4x4 meshMatrix = Matrix4x4.TRS(-this.transform.position, Quaternion.identity, Vector3.one) * meshColliders[i].transform.localToWorldMatrix;
            OriginalColliderMeshData colliderMeshData = new OriginalColliderMeshData
            {
                Mesh = new ConstructionMesh(mesh),
                Transform = meshMatrix,
                ChunkIndex = colliderChunk.ChunkIndex,
                AttachmentData = attachmentData,
                GridPos = colliderChunk.GridPos,
                Layer = colliderChunk.Layer
            };
            colliderChunk.ColliderData.Add(colliderMeshData);
            _dirtyColliderChunks.Add(colliderChunk);
            colliderChunk.VertCount += colliderMeshData.Mesh.VertexCount;
            colliderChunk.TriCount += colliderMeshData.Mesh.TriCount;
            // Recording the entry on the attachment is what lets RemoveAttachment find it later.
            attachmentData.MeshColliderAttachments.Add(colliderMeshData);
        }
        RebuildDirtyMeshes();
    }
    
    public void InvalidateStructureProperties(AttachmentData dirtyAttachmentData) {}
    
    /// <summary>
    /// Leaving batch mode rebuilds everything queued while it was on; entering it only sets the
    /// flag.
    /// </summary>
    public void SetBatchMode(bool isBatchMode)
    {
        _isBatchMode = isBatchMode;
        if (!isBatchMode) RebuildDirtyMeshes();
    }
}
