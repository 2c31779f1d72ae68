/*
 * Bakes many static scene meshes and colliders into a few combined objects, with each step run
 * from the component's context menu. The gather commands fill Filters and TownColliders from the
 * open scene, and the bake and toggle commands work on those arrays, so a gather must run before
 * them. Render baking splits filters into one mesh-and-material piece per submesh and combines the
 * pieces by material into chunks of up to 65535 vertices. It then packs each material's leftover
 * chunk into multi-material meshes. Collision baking groups colliders by surface type, turns boxes
 * and capsules into scaled copies of CubeRef, and creates one MeshCollider object per combined
 * chunk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// a simple bake script we can run on the town.
/// - stealing renderers and meshes and baking out using submesh manipulation
/// </summary>
public class HurtStaticBaker : MonoBehaviour
{

    /// <summary>
    /// Mesh used in place of each box and capsule collider in BakeCollisions; each copy is scaled
    /// by a matrix built from the collider, and its vertex count counts toward the chunk limit.
    /// </summary>
    public Mesh CubeRef;
    /// <summary>
    /// Filled by the gather commands; read by the render bake, the filter toggles and the stat
    /// dump.
    /// </summary>
    public MeshFilter[] Filters;
    /// <summary>
    /// Filled by GatherColliders; read by BakeCollisions and the collider toggles.
    /// </summary>
    public Collider[] TownColliders;

    /// <summary>
    /// Collects combine instances for one material or surface type and starts a fresh list whenever
    /// the next mesh would push the running vertex total past 65535. CombineLists always holds at
    /// least one list, so ActiveCombineList, which is the last one, can always be read.
    /// </summary>
    private class MaterialBakeJob
    {
        public List<List<CombineInstance>> CombineLists;
        /// <summary>
        /// Holds the vertex total of the active list only, and is reset to zero each time a new
        /// list is opened.
        /// </summary>
        public int CurrentActiveVertCount;

        public MaterialBakeJob()
        {
            CombineLists = new List<List<CombineInstance>>();
            CombineLists.Add(new List<CombineInstance>());
            CurrentActiveVertCount = 0;
        }

        public List<CombineInstance> ActiveCombineList
        {
            get { return CombineLists[CombineLists.Count - 1]; }
        }
    }


    /// <summary>
    /// Holds one piece to bake: a mesh, its world matrix and the single material it draws with. A
    /// filter with several submeshes yields one of these per submesh.
    /// </summary>
    private class HurtCombineInstance
    {
        public Mesh Mesh;
        public Matrix4x4 Offset;
        public Material Material;
    }

    /// <summary>
    /// Reference-type holder used as a dictionary key in BakeFinalStage, so the mesh it points at
    /// can be swapped for a merged mesh without rekeying the dictionary.
    /// </summary>
    private class MeshContainer : ScriptableObject
    {
        public Mesh MeshRef;
    }

    /// <summary>
    /// Keeps the filters for the high-detail bake. It removes those whose renderer is disabled and
    /// those on LOD levels 1 and up, which leaves LOD 0 and objects without an LOD group.
    /// </summary>
    [ContextMenu("Gather HD")]
    public void GatherHD()
    {
        List<MeshFilter> initial = new List<MeshFilter>();
        initial.AddRange(FindObjectsOfType<MeshFilter>());

        List<Renderer> hdRenderers = new List<Renderer>();
        foreach (var mf in initial)
        {
            var mr = mf.GetComponent<MeshRenderer>();
            if (!mr.enabled)
            {
                hdRenderers.Add(mr);
            }
            var lodGroup = mf.GetComponent<LODGroup>();
            if (lodGroup != null)
            {
                var loDs = lodGroup.GetLODs();
                if (loDs.Length > 1)
                {
                    for (int i = 1; i < loDs.Length; i++)
                    {
                        hdRenderers.AddRange(loDs[i].renderers);
                    }
                }
            }
        }

        foreach (var r in hdRenderers)
        {
            var mf = r.GetComponent<MeshFilter>();
            if (mf == null)
            {
                continue;
            }
            // Removal goes through the renderer's own MeshFilter, because LOD renderers can sit on
            // other objects; a renderer with no filter beside it is skipped.
            initial.Remove(mf);
        }

        Filters = initial.ToArray();
    }

    /// <summary>
    /// Mirrors GatherHD for the low-detail bake: it drops disabled renderers, anything marked with
    /// ExcludeFromLoFiBake, and every LOD level except the last.
    /// </summary>
    [ContextMenu("Gather lo fi")]
    public void GatherLowFi()
    {
        List<MeshFilter> initial = new List<MeshFilter>();
        initial.AddRange(FindObjectsOfType<MeshFilter>());

        List<Renderer> excludedRenderers = new List<Renderer>();
        foreach (var mf in initial)
        {
            var mr = mf.GetComponent<MeshRenderer>();
            if (!mr.enabled)
            {
                excludedRenderers.Add(mr);
            }

            var excludeFlag = mf.GetComponent<ExcludeFromLoFiBake>();
            if (excludeFlag != null)
            {
                // A renderer that is both disabled and excluded is added twice; the second Remove
                // finds nothing, so the duplicate does no harm.
                excludedRenderers.Add(mr);
                continue;
            }

            var lodGroup = mf.GetComponent<LODGroup>();
            if (lodGroup != null)
            {
                var loDs = lodGroup.GetLODs();
                if (loDs.Length > 1)
                {
                    // The loop stops before the last index, so in a three-level group only level 2
                    // survives. A group with a single level keeps it, because the length check
                    // fails.
                    for (int i = 0; i < loDs.Length - 1; i++)
                    {
                        excludedRenderers.AddRange(loDs[i].renderers);
                    }
                }
            }

        }

        foreach (var r in excludedRenderers)
        {
            var mf = r.GetComponent<MeshFilter>();
            if (mf == null)
            {
                continue;
            }
            initial.Remove(mf);
        }

        Filters = initial.ToArray();
    }

    /// <summary>
    /// Triggers are skipped, so only solid colliders reach the collision bake.
    /// </summary>
    [ContextMenu("Gather colliders")]
    public void GatherColliders()
    {
        var colliders = FindObjectsOfType<Collider>();
        var initial = new List<Collider>();

        foreach (var col in colliders)
        {
            if (col.isTrigger)
            {
                continue;
            }
            initial.Add(col);
        }

        TownColliders = initial.ToArray();
    }

    [ContextMenu("BAKE COLLISIONS")]
    public void BakeCollisions()
    {
        // Mesh colliders go in one map and every other collider type in another. Both maps are
        // keyed by surface type, and an object without MaterialConfig counts as Dirt.
        var regularColliderDict = new Dictionary<EMaterialType, List<Collider>>();
        var meshColliderDict = new Dictionary<EMaterialType, List<MeshCollider>>();


        foreach (var c in TownColliders)
        {
            var matConfig = c.GetComponent<MaterialConfig>();
            var materialType = matConfig == null ? EMaterialType.Dirt : matConfig.Material;

            var isMeshCollider = c as MeshCollider != null;

            if (isMeshCollider)
            {
                List<MeshCollider> mc;
                if (!meshColliderDict.TryGetValue(materialType, out mc))
                {
                    mc = new List<MeshCollider>();
                    meshColliderDict.Add(materialType, mc);
                }

                mc.Add(c as MeshCollider);
            }
            else
            {
                List<Collider> s;

                if (!regularColliderDict.TryGetValue(materialType, out s))
                {
                    s = new List<Collider>();
                    regularColliderDict.Add(materialType, s);
                }

                s.Add(c);
            }
        }


        var mbJobDict = new Dictionary<EMaterialType, MaterialBakeJob>();

        foreach (var kvp in meshColliderDict)
        {
            MaterialBakeJob bj;
            if (!mbJobDict.TryGetValue(kvp.Key, out bj))
            {
                bj = new MaterialBakeJob();
                mbJobDict.Add(kvp.Key, bj);
            }

            foreach (var mc in kvp.Value)
            {
                var mesh = mc.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }

                // Opens a new list when this mesh would take the chunk past 65535 vertices, the
                // most a 16-bit index buffer can address. For example, 60000 in the list plus a
                // 10000-vertex mesh starts a fresh list at 0 before the mesh is added.
                if (bj.CurrentActiveVertCount + mesh.vertexCount > 65535)
                {
                    bj.CombineLists.Add(new List<CombineInstance>());
                    bj.CurrentActiveVertCount = 0;
                }

                // CombineInstance leaves subMeshIndex at 0, so only submesh 0 of each collider
                // mesh enters the combine.
                if (mesh.subMeshCount > 1)
                {
                    Debug.LogWarningFormat(mesh, "{0} has multiple submeshes, only the first will be considered for the bake", mesh.name);
                }

                CombineInstance ci = new CombineInstance
                {
                    mesh = mesh,
                    transform = mc.transform.localToWorldMatrix
                };

                bj.ActiveCombineList.Add(ci);
                bj.CurrentActiveVertCount += mesh.vertexCount;
            }
        }


        foreach (var kvp in regularColliderDict)
        {
            MaterialBakeJob bj;
            // Reuses the job already created for this surface type by the mesh-collider pass, so
            // boxes, capsules and meshes of one type share chunks.
            if (!mbJobDict.TryGetValue(kvp.Key, out bj))
            {
                bj = new MaterialBakeJob();
                mbJobDict.Add(kvp.Key, bj);
            }

            foreach (var collider in kvp.Value)
            {
                var offset = collider.transform.localToWorldMatrix;
                if (collider is BoxCollider)
                {
                    var bc = collider as BoxCollider;
                    // The collider center is scaled and rotated into world space and added to the
                    // position, and the box size is scaled the same way. If GetScale gives (2,2,2)
                    // and GetRotation no rotation, a position of (5,0,0), center (0,1,0) and size
                    // (1,1,1) place the cube at (5,2,0) with size (2,2,2).
                    var scale = offset.GetScale();
                    var size = bc.center;
                    var pos = offset.GetPosition() + offset.GetRotation() * Vector3.Scale(scale, size);
                    var realSize = Vector3.Scale(scale, bc.size);
                    // SetTRS replaces the whole matrix with one whose scale is the box size, so
                    // the result matches the collider only if CubeRef spans one unit on each axis.
                    offset.SetTRS(pos, offset.GetRotation(), realSize);
                    CombineInstance ci = new CombineInstance
                    {
                        mesh = CubeRef,
                        transform = offset
                    };
                    if (bj.CurrentActiveVertCount + CubeRef.vertexCount > 65535)
                    {
                        bj.CombineLists.Add(new List<CombineInstance>());
                        bj.CurrentActiveVertCount = 0;
                    }

                    bj.ActiveCombineList.Add(ci);
                    bj.CurrentActiveVertCount += CubeRef.vertexCount;
                    continue;
                }

                if (collider is CapsuleCollider)
                {
                    var cc = collider as CapsuleCollider;
                    var scale = offset.GetScale();
                    var size = cc.center;
                    var pos = offset.GetPosition() + offset.GetRotation() * Vector3.Scale(scale, size);
                    var boxScale = Vector3.one;
                    // A capsule becomes a box aligned with its axis (0=X, 1=Y, 2=Z). The
                    // capsule's diameter is used as the box width.
                    switch (cc.direction)
                    {
                        case 0:
                            boxScale = new Vector3(cc.height, cc.radius * 2f, cc.radius * 2f);
                            break;
                        case 1:
                            boxScale = new Vector3(cc.radius * 2f, cc.height, cc.radius * 2f);
                            break;
                        case 2:
                            boxScale = new Vector3(cc.radius * 2f, cc.radius * 2f, cc.height);
                            break;
                    }
                    // With direction 1, radius 0.5 and height 3, boxScale is (1,3,1) before the
                    // transform scale multiplies it.
                    var realSize = Vector3.Scale(scale, boxScale);
                    offset.SetTRS(pos, offset.GetRotation(), realSize);
                    CombineInstance ci = new CombineInstance
                    {
                        mesh = CubeRef,
                        transform = offset
                    };

                    if (bj.CurrentActiveVertCount + CubeRef.vertexCount > 65535)
                    {
                        bj.CombineLists.Add(new List<CombineInstance>());
                        bj.CurrentActiveVertCount = 0;
                    }


                    bj.ActiveCombineList.Add(ci);
                    bj.CurrentActiveVertCount += CubeRef.vertexCount;
                    continue;
                }

                // Spheres are left out of the bake entirely; the warning names the collider so it
                // can be found.
                if (collider is SphereCollider)
                {
                    Debug.LogWarningFormat(collider,"We can't handle sphere colliders in bake, deal with this manually\n{0}", collider.name);
                    continue;
                }

                // Any other collider type that reaches this point, such as a TerrainCollider, is
                // logged and not baked.
                Debug.LogWarningFormat(collider,"We shouldn't have made it to this point with {0}", collider.name);
            }
        }

        // Each chunk list becomes its own new mesh, grouped again by surface type.
        Dictionary<EMaterialType, List<Mesh>> meshList = new Dictionary<EMaterialType, List<Mesh>>();
        foreach (var kvp in mbJobDict)
        {
            List<Mesh> existing;
            if (!meshList.TryGetValue(kvp.Key, out existing))
            {
                existing = new List<Mesh>();
                meshList.Add(kvp.Key, existing);
            }

            foreach (var combineList in kvp.Value.CombineLists)
            {
                Mesh m = new Mesh();
                m.CombineMeshes(combineList.ToArray());
                existing.Add(m);
            }
        }

        foreach (var kvp in meshList)
        {
            int count = 0;
            foreach (var c in kvp.Value)
            {
                // The counter restarts for each surface type, so the names run "Dirt collision
                // bake 0", "Dirt collision bake 1" and so on. The added MaterialConfig gives the
                // baked collider the same surface type as the colliders it combines.
                GameObject go = new GameObject(string.Format("{0} collision bake {1}",
                    kvp.Key.ToString(),
                    count++));

                var mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = c;
                var materialConfig = go.AddComponent<MaterialConfig>();
                materialConfig.Material = kvp.Key;
            }
        }
    }

    /// <summary>
    /// Runs the render bake on Filters and creates one new object per final mesh. The source
    /// objects are left as they are, and DisableFilters can hide them afterwards.
    /// </summary>
    [ContextMenu("BAKE CURRENT FILTERS")]
    public void BakeCurrentFilterList()
    {
        var realList = GetRealBakeListFromFilters();

        foreach (var hci in realList)
        {
            // EasyCombine appends tangents alongside vertices, so a mesh whose tangent count
            // differs from its vertex count is replaced by the result of Clone, with tangents
            // recalculated. The filter's sharedMesh is not reassigned.
            if (hci.Mesh.vertexCount != hci.Mesh.tangents.Length)
            {
                hci.Mesh = hci.Mesh.Clone();
                hci.Mesh.RecalculateTangents();
            }
        }

        var first = BakeFirstStage(realList);

        var final = BakeFinalStage(first);

        foreach (var kvp in final)
        {
            GameObject go = new GameObject(string.Format("Bake {0}", kvp.Key.GetInstanceID()));
            var mf = go.AddComponent<MeshFilter>();
            var mr = go.AddComponent<MeshRenderer>();
            mf.sharedMesh = kvp.Key;
            // The material order follows the submesh order built by BakeFinalStage, so the first
            // material draws submesh 0.
            mr.sharedMaterials = kvp.Value.ToArray();
        }
    }

    /// <summary>
    /// The toggles switch whole GameObjects, not only renderers, so colliders and scripts on the
    /// gathered objects switch with them.
    /// </summary>
    [ContextMenu("Enable filters")]
    public void EnableFilters()
    {
        foreach (var mf in Filters)
        {
            mf.gameObject.SetActive(true);
        }
    }

    [ContextMenu("Disable filters")]
    public void DisableFilters()
    {
        foreach (var mf in Filters)
        {
            mf.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Works like the filter toggles, applied to the objects of the gathered colliders.
    /// </summary>
    [ContextMenu("Enable colliders")]
    public void EnableColliders()
    {
        foreach (var c in TownColliders)
        {
            c.gameObject.SetActive(true);
        }
    }

    [ContextMenu("Disable colliders")]
    public void DisableColliders()
    {
        foreach (var c in TownColliders)
        {
            c.gameObject.SetActive(false);
        }
    }

    [ContextMenu("Count verts and tris in filters")]
    public void DumpFilterListStatCount()
    {
        int triCount = 0;
        int vertCount = 0;

        foreach (var mf in Filters)
        {
            vertCount += mf.sharedMesh.vertexCount;
            triCount += mf.sharedMesh.triangles.Length;
        }

        Debug.LogFormat("verts:{0} tris:{1} in filter list", vertCount, triCount);
    }

    /// <summary>
    /// Splits multi-submesh filters so each piece has exactly one material, pairing submesh i with
    /// sharedMaterials[i]. A single-submesh filter keeps its own mesh object and uses
    /// sharedMaterial.
    /// </summary>
    private List<HurtCombineInstance> GetRealBakeListFromFilters()
    {
        var instances = new List<HurtCombineInstance>();
        foreach (var mf in Filters)
        {
            if (mf.sharedMesh == null)
            {
                continue;
            }

            var mesh = mf.sharedMesh;
            var mr = mf.GetComponent<MeshRenderer>();
            if (mesh.subMeshCount == 1)
            {
                HurtCombineInstance hci = new HurtCombineInstance
                {
                    Mesh = mesh,
                    Material = mr.sharedMaterial,
                    Offset = mf.transform.localToWorldMatrix
                };

                instances.Add(hci);
            }
            else
            {
                var mats = mr.sharedMaterials;
                for (int i = 0; i < mesh.subMeshCount; i++)
                {
                    var m = mesh.GetSubmeshAsMesh(i);
                    HurtCombineInstance hci = new HurtCombineInstance
                    {
                        Mesh = m,
                        Material = mats[i],
                        Offset = mf.transform.localToWorldMatrix
                    };
                    instances.Add(hci);
                }
            }
        }

        return instances;
    }

    /// <summary>
    /// Groups pieces by material and combines each group into chunks under the vertex limit. Each
    /// material's list is in chunk order, and every chunk except the last was closed because the
    /// next mesh did not fit.
    /// </summary>
    private Dictionary<Material, List<Mesh>> BakeFirstStage(List<HurtCombineInstance> instances)
    {
        Dictionary<Material, MaterialBakeJob> bakeDict = new Dictionary<Material, MaterialBakeJob>();

        foreach (var hci in instances)
        {
            MaterialBakeJob bj;
            if (!bakeDict.TryGetValue(hci.Material, out bj))
            {
                bj = new MaterialBakeJob();
                bakeDict.Add(hci.Material, bj);
            }

            //oh this mesh doesn't fit into our current list, so add a new one
            if (bj.CurrentActiveVertCount + hci.Mesh.vertexCount > 65535)
            {
                bj.CombineLists.Add(new List<CombineInstance>());
                bj.CurrentActiveVertCount = 0;
            }

            CombineInstance ci = new CombineInstance
                                 {
                                     mesh = hci.Mesh,
                                     transform = hci.Offset
                                 };

            bj.ActiveCombineList.Add(ci);
            bj.CurrentActiveVertCount += hci.Mesh.vertexCount;
        }


        var dict = new Dictionary<Material, List<Mesh>>();

        foreach (var kvp in bakeDict)
        {
            Material m = kvp.Key;
            List<Mesh> meshList = new List<Mesh>();
            dict.Add(m, meshList);

            foreach (var combineList in kvp.Value.CombineLists)
            {
                // CombineMeshes merges into a single submesh by default, so each first-stage mesh
                // has one submesh for its one material.
                Mesh mesh = new Mesh();
                mesh.CombineMeshes(combineList.ToArray());
                meshList.Add(mesh);
            }
        }

        return dict;
    }

    /// <summary>
    /// Chunks that were closed when full become single-material results. Only the last, partly
    /// filled chunk of each material is packed together with others.
    /// </summary>
    private Dictionary<Mesh, List<Material>> BakeFinalStage(Dictionary<Material, List<Mesh>> firstStageResult)
    {
        Dictionary<Mesh, List<Material>> result = new Dictionary<Mesh, List<Material>>();
        Dictionary<MeshContainer, List<Material>> meshToMaterial = new Dictionary<MeshContainer, List<Material>>();

        foreach (var kvp in firstStageResult)
        {
            //assign all but the last one (which is the last remainder)
            for (int i = 0; i < kvp.Value.Count - 1; i++)
            {
                result.Add(kvp.Value[i], new List<Material> { kvp.Key });
            }

            // A separate wrapper per material keeps each leftover chunk distinct as a key, even
            // while its mesh is later replaced.
            var nonFullMesh = ScriptableObject.CreateInstance<MeshContainer>();
            nonFullMesh.MeshRef = kvp.Value[kvp.Value.Count - 1];
            meshToMaterial.Add(nonFullMesh, new List<Material> { kvp.Key });
        }

        HashSet<MeshContainer> removeFromDictSet = new HashSet<MeshContainer>();

        // Greedy pairwise packing: each container not yet absorbed takes in every other unabsorbed
        // container while the combined count stays under 65535, and marks each one it takes for
        // removal. If A with 30000 vertices is visited first and B and C have 20000 each, A takes
        // B and reaches 50000. C would make 70000, so it stays alone.
        foreach (var kvp in meshToMaterial)
        {
            foreach (var otherKvp in meshToMaterial)
            {
                if (kvp.Key.MeshRef == otherKvp.Key.MeshRef)
                {
                    continue;
                }

                if (removeFromDictSet.Contains(otherKvp.Key) || removeFromDictSet.Contains(kvp.Key))
                {
                    continue;
                }

                // Uses >=, so a pair totalling exactly 65535 vertices is not merged.
                if (kvp.Key.MeshRef.vertexCount + otherKvp.Key.MeshRef.vertexCount >= 65535)
                {
                    continue;
                }

                var combinedMesh = EasyCombine(kvp.Key.MeshRef, otherKvp.Key.MeshRef);
                // Only the container's field and its material list change, not the dictionary
                // itself, so the nested enumeration over meshToMaterial stays valid.
                kvp.Key.MeshRef = combinedMesh;
                removeFromDictSet.Add(otherKvp.Key);
                // Materials are appended in the same order that EasyCombine appends submeshes,
                // which keeps material i on submesh i.
                kvp.Value.AddRange(otherKvp.Value);

            }
        }

        foreach (var kvp in meshToMaterial)
        {
            if (removeFromDictSet.Contains(kvp.Key))
            {
                continue;
            }

            result.Add(kvp.Key.MeshRef, kvp.Value);
        }

        return result;
    }

    /// <summary>
    /// Concatenates two meshes' vertex data and keeps every source submesh as a separate submesh,
    /// with mesh1's first. Mesh2's triangle indices are shifted by mesh1's vertex count, so if
    /// mesh1 has 4 vertices, mesh2's triangle (0,1,2) becomes (4,5,6). Only the first UV channel is
    /// copied.
    /// </summary>
    private Mesh EasyCombine(Mesh mesh1, Mesh mesh2)
    {
        SimpleStaticMeshData meshData = new SimpleStaticMeshData();

        meshData.Verts.AddRange(mesh1.vertices);
        meshData.Verts.AddRange(mesh2.vertices);

        // Each attribute is appended mesh by mesh, so it lines up with the vertices only when both
        // meshes carry it at full length.
        meshData.Normals.AddRange(mesh1.normals);
        meshData.Normals.AddRange(mesh2.normals);

        meshData.Tangents.AddRange(mesh1.tangents);
        meshData.Tangents.AddRange(mesh2.tangents);

        meshData.UVs.AddRange(mesh1.uv);
        meshData.UVs.AddRange(mesh2.uv);

        for (int i = 0; i < mesh1.subMeshCount; i++)
        {
            var tris = new List<int>();
            tris.AddRange(mesh1.GetTriangles(i));
            meshData.Tris.Add(tris);
        }

        var verticeOffset1 = mesh1.vertexCount;

        for (int i = 0; i < mesh2.subMeshCount; i++)
        {
            var tris = new List<int>();
            tris.AddRange(mesh2.GetTriangles(i));
            for (int j = 0; j < tris.Count; j++)
            {
                tris[j] += verticeOffset1;
            }

            meshData.Tris.Add(tris);
        }

        Mesh result = new Mesh();
        meshData.ToMesh(result);

        return result;
    }
}
