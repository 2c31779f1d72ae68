/*
 * Merges attachment meshes into combined chunk meshes, one list of chunks per grid cell. A chunk
 * holds one material and takes new meshes while its vertex count stays under ChunkMaxVerts.
 * AttachAttachment and RemoveAttachment edit a chunk's RenderData, mark it dirty, and call
 * Rebuild, which recombines or disposes it. InvalidateColor then writes per-attachment vertex
 * colors using the RenderData order. In batch mode, rebuilds and color updates wait until
 * SetBatchMode(false).
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The combined mesh, identity transform and material for one chunk.
/// </summary>
public struct RenderMeshData
{
    public ConstructionMesh ConstructionMesh;
    public Matrix4x4 Transform;
    public Material Material;

    public RenderMeshData(ConstructionMesh constructionMesh, Matrix4x4 matrix, Material mat)
    {
        ConstructionMesh = constructionMesh;
        Transform = matrix;
        Material = mat;
    }
}


/// <summary>
/// One source mesh of an attachment inside a chunk. Its position in the chunk's RenderData decides
/// which vertex range it occupies after combining.
/// </summary>
public class OriginalRenderMeshData
{
    public ConstructionMesh ConstructionMesh;
    public AttachmentData AttachmentData;
    public Matrix4x4 Transform;
    public int ChunkIndex;
    public GridPos3 GridPos;
}


/// <summary>
/// VertCount is added to in AttachAttachment and compared with ChunkMaxVerts in GetRenderChunk.
/// </summary>
public class OriginalRenderChunk
{
    public List<OriginalRenderMeshData> RenderData;
    public uint VertCount;
    public int ChunkIndex;
    public MeshFilter MeshFilter;
    public GridPos3 GridPos;
    public bool IsInitialized;
    public Material Material;
    public RenderMeshData RenderMesh;
}

public class StructureRenderer : HurtMonoBehavior, IStructureComponent, IStructureRenderer
{
    public static readonly Color DefaultColor = new Color(0, 0, 0, 1);

    private const float GridYScale = 3f;

    private const int ChunkMaxVerts = 10000;

    private const float ChunkSize = 40f;

    /// <summary>
    /// One entry per chunk ever created; OnNetDestroy destroys these meshes.
    /// </summary>
    public List<RenderMeshData> CombinedMeshes;

    /// <summary>
    /// Attachment to the chunks holding its meshes, used for removal and for color invalidation.
    /// </summary>
    private Dictionary<AttachmentData,List<OriginalRenderChunk>> _attachmentRenderMapping;

    private List<OriginalRenderChunk> _dirtyMeshes;

    private Dictionary<GridPos3, List<OriginalRenderChunk>> _meshOriginals;

    /// <summary>
    /// Chunks waiting for a color refresh; they accumulate during batch mode.
    /// </summary>
    private HashSet<OriginalRenderChunk> _dirtyPropertyChunks;

    private bool _isBatchMode;

    /// <summary>
    /// Looked up in InvalidateColor; a cached array is used only when its length still matches the
    /// mesh vertex count.
    /// </summary>
    private Dictionary<OriginalRenderChunk, Color32[]> _colorCache;


    //Hack for player skins
    public Action<OriginalRenderChunk> OnRenderChunkDisposed;

    //Hack for player skins
    public Action<OriginalRenderChunk> OnRenderChunkCreated;


    #region Init

    private StructureRenderer()
    {
        CombinedMeshes = new List<RenderMeshData>();
        _attachmentRenderMapping = new Dictionary<AttachmentData, List<OriginalRenderChunk>>();
        _meshOriginals = new Dictionary<GridPos3, List<OriginalRenderChunk>>();
        _dirtyMeshes = new List<OriginalRenderChunk>();
        _dirtyPropertyChunks = new HashSet<OriginalRenderChunk>();
        _colorCache = new Dictionary<OriginalRenderChunk, Color32[]>();
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Grid cell built from ChunkSize with a Y scale of GridYScale.
    /// </summary>
    private static GridPos3 GetGridPos(Vector3 position)
    {
        return new GridPos3(position, ChunkSize, new Vector3(1f, GridYScale, 1f));
    }

    public void InvalidateStructureProperties(AttachmentData attachment)
    {
        if (attachment == null)
        {
            Debug.LogError("Attachment was null!");
            return;
        }
        List<OriginalRenderChunk> meshes;
        if (_attachmentRenderMapping.TryGetValue(attachment, out meshes))
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                OriginalRenderChunk originalRenderChunk = meshes[i];
                _dirtyPropertyChunks.Add(originalRenderChunk);
            }
        }
        InvalidateDirtyColors();
    }

    private void InvalidateDirtyColors()
    {
        // In batch mode the set is left intact, so SetBatchMode(false) flushes it later.
        if (_isBatchMode)
            return;
        var enumerator = _dirtyPropertyChunks.GetEnumerator();
        while(enumerator.MoveNext())
        {
            InvalidateColor(enumerator.Current);
        }
        _dirtyPropertyChunks.Clear();
    }

    public void SetBatchMode(bool isBatchMode)
    {
        _isBatchMode = isBatchMode;
        if (!isBatchMode)
        {
            // Rebuild runs first so meshes have their final vertex counts before colors are
            // written.
            Rebuild();
            InvalidateDirtyColors();
        }
    }

    public uint GetRenderCost()
    {
        return 0;
    }

    private void Rebuild()
    {
        if (_isBatchMode)
            return;

        // Iterates back to front because DisposeRenderChunk removes entries from _dirtyMeshes
        // during the loop.
        for (int i = _dirtyMeshes.Count - 1; i >= 0; i--)
        {
            OriginalRenderChunk originalRenderChunk = _dirtyMeshes[i];
            if (originalRenderChunk == null)
            {
                Debug.LogError("Dirty meshes contained null OriginalRenderChunk!", this);
                continue;
            }
            List<OriginalRenderMeshData> renderData = originalRenderChunk.RenderData;
            if (renderData.Count == 0)
            {
                DisposeRenderChunk(originalRenderChunk);
            }
            else
            {
                var combineInstances = new CombineInstance[renderData.Count];
                // RenderMesh is a struct copy, but it holds the same Mesh reference, so combining
                // into it updates the chunk's visible mesh.
                var combinedRenderData =  originalRenderChunk.RenderMesh;
                for (var j = 0; j < renderData.Count; ++j)
                {
                    combineInstances[j].mesh = renderData[j].ConstructionMesh.Mesh;
                    combineInstances[j].transform = renderData[j].Transform;
                }              
                // Vertices are laid out in RenderData order, which is what InvalidateColor relies
                // on.
                combinedRenderData.ConstructionMesh.Mesh.CombineMeshes(combineInstances, true);
                combinedRenderData.ConstructionMesh.Mesh.RecalculateBounds();
                InvalidateColor(originalRenderChunk);
            }
        }
        _dirtyMeshes.Clear();
    }

    /// <summary>
    /// Unlinks the chunk from every mapping and dirty list, then destroys its mesh and GameObject.
    /// Subscribers are told first, while the chunk is still intact.
    /// </summary>
    private void DisposeRenderChunk(OriginalRenderChunk originalRenderChunk)
    {
        if (OnRenderChunkDisposed != null)
        {
            OnRenderChunkDisposed(originalRenderChunk);
        }
        var mappingEnumerator = _attachmentRenderMapping.GetEnumerator();
        while(mappingEnumerator.MoveNext())
        {
            mappingEnumerator.Current.Value.Remove(originalRenderChunk);
        }
        var gridEnumerator = _meshOriginals.GetEnumerator();
        while(gridEnumerator.MoveNext())
        {
            gridEnumerator.Current.Value.Remove(originalRenderChunk);
        }
        _dirtyMeshes.Remove(originalRenderChunk);
        Destroy(originalRenderChunk.MeshFilter.sharedMesh);
        Destroy(originalRenderChunk.MeshFilter.gameObject);
    }

    /// <summary>
    /// Walks RenderData in combine order; each attachment owns the next VertexCount vertices. Alpha
    /// encodes health as round(Health / 65535 × 255), so 65535 gives 255, 13107 gives 51 and 0
    /// gives 0. The RGB comes from the attachment's property color.
    /// </summary>
    public void InvalidateColor(OriginalRenderChunk originalRenderChunk)
    {
        var mesh = originalRenderChunk.RenderMesh.ConstructionMesh.Mesh;
        var count = mesh.vertexCount;
        Color32[] meshColors;
        int i;
        // On a cache miss or a changed vertex count, every vertex starts at DefaultColor.
        if (!_colorCache.TryGetValue(originalRenderChunk, out meshColors) || meshColors.Length != count)
        {
            meshColors = new Color32[count];
            for (i = 0; i < meshColors.Length; i++)
            {
                meshColors[i] = (Color32)DefaultColor;
            }
        }
        uint baseVertCounter = 0;
        for (var a = 0; a < originalRenderChunk.RenderData.Count; a++)
        {
            OriginalRenderMeshData attachment = originalRenderChunk.RenderData[a];
            uint vertexCount = attachment.ConstructionMesh.VertexCount;
            AttachmentProperties properties = attachment.AttachmentData.Properties;
            Color32 propertyColor = properties.Color;
            byte alpha = (byte)Mathf.RoundToInt((properties.Health / 65535f) * 255f);
            propertyColor = new Color32(propertyColor.r,propertyColor.g,propertyColor.b,alpha);
            // An attachment whose color equals DefaultColor leaves its vertices as they already
            // are.
            if (propertyColor != DefaultColor)
            {
                for (uint j = baseVertCounter; j < baseVertCounter + vertexCount; j++)
                {
                    try
                    {
                        meshColors[j] = propertyColor;
                    }
                    catch (IndexOutOfRangeException )
                    {
                        Debug.LogError(string.Format("Exception updating at {0}. VertCount = {1}. VertCounter = {2}. Total verts = {3}", j, vertexCount, baseVertCounter, originalRenderChunk.VertCount), originalRenderChunk.MeshFilter);
                    }
                }
            }
            baseVertCounter += vertexCount;
        }
        mesh.colors32 = meshColors;
    }

    /// <summary>
    /// Takes this attachment's meshes out of every chunk they were in, marks those chunks dirty and
    /// rebuilds. A chunk left empty is disposed inside Rebuild.
    /// </summary>
    public void RemoveAttachment(AttachmentData attachmentData)
    {
        List<OriginalRenderChunk> originalsList;
        if (!_attachmentRenderMapping.TryGetValue(attachmentData, out originalsList))
        {
            Debug.LogError("Failed to removed attachment");
            return;
        }
        for (var i = 0; i < originalsList.Count; i++)
        {
            var renderChunk = originalsList[i];
            List<OriginalRenderMeshData> attachmentMeshDatas = attachmentData.MeshRendererAttachments;
            for (int j = 0; j < attachmentMeshDatas.Count; j++)
            {
                renderChunk.RenderData.Remove(attachmentMeshDatas[j]);
            }
            if (!_dirtyMeshes.Contains(renderChunk))
            {
                _dirtyMeshes.Add(renderChunk);
            }
        }
        _attachmentRenderMapping.Remove(attachmentData);
        Rebuild();
    }

    /// <summary>
    /// Each mesh filter on the prefab goes into a chunk chosen by the attachment's position and
    /// that filter's material. Its transform is the filter's world matrix shifted by minus this
    /// renderer's position, matching chunk objects placed at local zero under this transform. Only
    /// the first filter plays a build puff, and only outside batch mode.
    /// </summary>
    public void AttachAttachment(AttachmentData attachmentData, StaticConstructionAttachment constructionAttachment)
    {
        MeshFilter[] meshFilters = attachmentData.Prefab.MeshFilters;
        if (_attachmentRenderMapping.ContainsKey(attachmentData))
        {
            Debug.LogError("Attachment Render Mapping already contained AttachmentData!");
        }
        var renderChunks = new List<OriginalRenderChunk>();
        for (var i = 0; i < meshFilters.Length; i++)
        {
            var filter = meshFilters[i];
            var renderChunk = GetRenderChunk(attachmentData.ObjectPosition, attachmentData.Prefab.GetMaterialFromFilter(filter));
            // Null only when there is no material and no ErrorMaterial; this filter is then
            // skipped.
            if (renderChunk == null)
                continue;
            Mesh mesh = filter.sharedMesh;
            Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(-transform.position, Quaternion.identity, Vector3.one) * filter.transform.localToWorldMatrix;
            if (!_isBatchMode && i == 0)
            {
                Singleton<EffectManager>.Instance.BuildPuffClient(filter.transform.position, filter.transform.rotation, filter.transform.lossyScale, meshFilters[i].sharedMesh);
            }
            var meshData = new OriginalRenderMeshData{
                ConstructionMesh = new ConstructionMesh(mesh),
                Transform = localToWorldMatrix,
                ChunkIndex = renderChunk.ChunkIndex,
                AttachmentData = attachmentData,
                GridPos = renderChunk.GridPos
            };
            renderChunk.RenderData.Add(meshData);
            attachmentData.MeshRendererAttachments.Add(meshData);
            renderChunk.VertCount += meshData.ConstructionMesh.VertexCount;
            if (!_dirtyMeshes.Contains(renderChunk))
            {
                _dirtyMeshes.Add(renderChunk);
            }
            renderChunks.Add(renderChunk);
        }
        // Overwrites any existing mapping; a duplicate attach is only logged above.
        _attachmentRenderMapping[attachmentData] = renderChunks;
        Rebuild();
    }

    /// <summary>
    /// Searches newest chunks first for one with the same material under the vertex limit, and
    /// creates one if none fits. The limit is checked before adding, so a chunk at 9,990 vertices
    /// still accepts a 500-vertex mesh and ends at 10,490.
    /// </summary>
    public OriginalRenderChunk GetRenderChunk(Vector3 position, Material material)
    {
        GridPos3 gridPos = GetGridPos(position);
        List<OriginalRenderChunk> gridChunks;
        if (!_meshOriginals.TryGetValue(gridPos, out gridChunks))
        {
            // Creating the list here gives CreateNewRenderChunk a list to append the new chunk to.
            _meshOriginals[gridPos] = new List<OriginalRenderChunk>();
            gridChunks = _meshOriginals[gridPos];
        }
        for (var i = gridChunks.Count - 1; i >= 0; i--)
        {
            var originalRenderChunk = gridChunks[i];
            if (originalRenderChunk.Material == material && originalRenderChunk.VertCount < ChunkMaxVerts)
            {
                return originalRenderChunk;
            }
        }
        return CreateNewRenderChunk(material, gridPos, gridChunks);
    }

    private OriginalRenderChunk CreateNewRenderChunk(Material material, GridPos3 gridPos,List<OriginalRenderChunk> gridChunks)
    {
        if (material == null)
        {
            Debug.LogError("Material was null!");
            material = Singleton<ConstructionManager>.Instance.ErrorMaterial;
            if (material == null)
            {
                return null;
            }
        }
        // The index is the chunk's position in its grid cell's list.
        var chunkIndex = gridChunks.Count;
        var chunkObject = new GameObject("RenderObject_" + gridPos + "_" + material.name);
        chunkObject.gameObject.layer = 22;
        chunkObject.transform.SetParent(transform);
        chunkObject.transform.localPosition = Vector3.zero;
        var meshFilter = chunkObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = new Mesh();                 
        meshFilter.sharedMesh.RecalculateBounds();
        var meshRenderer = chunkObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;
        var renderData = new RenderMeshData(new ConstructionMesh(meshFilter.sharedMesh), Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one), material);
        var renderChunk = new OriginalRenderChunk
        {
            RenderData = new List<OriginalRenderMeshData>(),
            ChunkIndex = chunkIndex,
            GridPos = gridPos,
            Material = material,
            RenderMesh = renderData,
            MeshFilter = meshFilter
        };
        // Registered in CombinedMeshes so OnNetDestroy can destroy its mesh.
        CombinedMeshes.Add(renderData);
        gridChunks.Add(renderChunk);
        if (OnRenderChunkCreated != null)
        {
            OnRenderChunkCreated(renderChunk);
        }
        return renderChunk;
    }

    /// <summary>
    /// Destroys every combined mesh and clears the chunk lists and the attachment mapping.
    /// </summary>
    public void OnNetDestroy()
    {
        for (var i = 0; i < CombinedMeshes.Count; i++)
        {
            Destroy(CombinedMeshes[i].ConstructionMesh.Mesh);
        }
        CombinedMeshes.Clear();
        _dirtyMeshes.Clear();
        _attachmentRenderMapping.Clear();
    }
    #endregion
}
