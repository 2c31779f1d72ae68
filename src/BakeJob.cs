/*
 * Collects the attachment configs, each with a mask index, that are to be combined into one mesh
 * at a given level of detail, and mirrors each added attachment and its first override UV into Key
 * so the result can be looked up in BakeJobCache. GetMaterials builds the renderer's material
 * array, one entry per distinct material, sized either by a cached mesh's submesh count or by
 * counting the configs' materials. Clear empties the dictionaries in place and drops Data, Key,
 * TargetMesh and the callback so the object can be filled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;

public class BakeJob
{
    // consumer of the mesh
    public RenderReferenceBase Consumer;

    // level of detail
    public ELODState LODLevel;

    // config
    public Dictionary<SkinnedMeshAttachmentConfiguration, int> Configs;

    // UV overrides of the mesh
    public Dictionary<SkinnedMeshAttachmentConfiguration, List<Vector2>> CustomUVOverrides;

    // static or skinned
    public bool IsStatic;

    // mesh data used to represent the triangles, etc
    public MeshData Data;

    public Action OnJobComplete;

    public BakeJob()
    {
        this.Configs = new Dictionary<SkinnedMeshAttachmentConfiguration, int>();
        this.CustomUVOverrides = new Dictionary<SkinnedMeshAttachmentConfiguration, List<Vector2>>();
    }

    public void Clear()
    {
        Configs.Clear();
        CustomUVOverrides.Clear();
        // Data is cleared before being dropped, so its lists are emptied for any other holder of
        // the same MeshData.
        if (Data != null)
        {
            Data.Clear();
            Data = null;
        }

        OnJobComplete = null;
        Key = null;
        TargetMesh = null;
    }

    // cache of materials
    static Material[] _noMaterials = new Material[0];

    /// <summary>
    /// Scratch set shared by all jobs for GetSubmeshCount; being static, it is cleared at the start
    /// of each count instead of allocated per call.
    /// </summary>
    static HashSet<Material> _materialCounter = new HashSet<Material>();

    // add to the job using config
    public void AddToJob(SkinnedMeshAttachmentConfiguration config, int maskIndex = 0, List<Vector2> customUVOverride = null)
    {
        // Key must already be assigned, because each accepted config adds its attachment to
        // Key.Attachments; Dictionary.Add makes a second add of the same config throw.
        if (config == null)
        {
            Debug.LogError("Cannot add a null config to a bake job");
            return;
        }

        MeshAttachment attachment = config.GetAttachmentForLOD(LODLevel);
        if (attachment == null)
        {
            Debug.LogError(string.Format("config {0} returned a null attachment @ lod {1}, couldn't add to job", config.name, LODLevel));
            return;
        }

        this.Configs.Add(config, maskIndex);
        Key.Attachments.Add(attachment);
        // Only the first UV of the override list is recorded in Key, while the full list is kept
        // in CustomUVOverrides.
        if (customUVOverride != null && customUVOverride.Count > 0)
        {
            this.CustomUVOverrides.Add(config, customUVOverride);
            Key.UVOverrides.Add(attachment, customUVOverride[0]);
        }
    }

    public Material[] GetMaterials()
    {
        // With no configs the shared empty array is returned, so callers should not write into it.
        if (Configs == null || Configs.Count <= 0)
        {
            return _noMaterials;
        }

        if (BakeJobCache.HasCache(Key))
        {
            // For a cached mesh the material array is sized by the cached mesh's submesh count.
            // GetMesh takes a reference, which is handed back as only the count is read here.
            Mesh cachedMesh = BakeJobCache.GetMesh(Key);
            BakeJobCache.DeregisterMeshReference(cachedMesh);
            Material[] materials = new Material[cachedMesh.subMeshCount];
            try
            {
                var refs = BakeJobCache.GetConfigRefs(Key);
                int subMeshCount = 0;
                for (int i = 0; i < refs.Length; ++i)
                {
                    var mat = refs[i].GetMaterial(Configs[refs[i]]);
                    bool cont = false;
                    // A material already placed is skipped, so subMeshCount advances only for new
                    // materials, in the order the cache lists the configs.
                    for (int j = 0; j < materials.Length; j++)
                    {
                        if (mat == materials[j])
                        {
                            cont = true;
                            break;
                        }
                    }
                    if (cont)
                        continue;

                    materials[subMeshCount] = mat;
                    ++subMeshCount;
                }
            }
            catch
            {
            }
            return materials;
        }

        // The length is the number of distinct materials. Example: configs A and B resolving to M1
        // and C to M2 give length 2 and, in enumeration order, [M1, M2].
        Material[] materialsList = new Material[GetSubmeshCount()];

        int materialCount = 0;
        var enumerator = Configs.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Material material = enumerator.Current.Key.GetMaterial(enumerator.Current.Value);

            bool found = false;
            // Duplicates are found by scanning the whole array, including slots not filled yet.
            for (int i = 0; i < materialsList.Length; i++)
            {
                if (materialsList[i] == material)
                {
                    found = true;
                }
            }
            if (found)
                continue;

            materialsList[materialCount++] = material;
        }
        return materialsList;
    }

    private int GetSubmeshCount()
    {
        if (Configs == null)
        {
            return 0;
        }
        _materialCounter.Clear();

        var entries = Configs.GetEnumerator();
        while (entries.MoveNext())
        {
            _materialCounter.Add(entries.Current.Key.GetMaterial(entries.Current.Value));
        }
        return _materialCounter.Count;
    }

    public void Dump()
    {
        if (Configs == null)
        {
            Debug.Log("Job had null configs");
            return;
        }
        Dictionary<SkinnedMeshAttachmentConfiguration, int>.Enumerator enumerator = Configs.GetEnumerator();

        // The job is named by Key's hash code, or MISSINGKEY when no key is set; each config then
        // adds a line with its name and mask index.
        string dump = string.Format("Dumping job {1} with {0} configs", Configs.Count, Key == null ? "MISSINGKEY" : Key.GetHashCode().ToString());
        while (enumerator.MoveNext())
        {
            dump += string.Format("\n{0} MaskIndex:{1}", enumerator.Current.Key.name, enumerator.Current.Value);
        }

        Debug.Log(dump);
    }

    /// <summary>
    /// AddToJob fills this key's attachment and UV override collections, and GetMaterials uses it
    /// to query BakeJobCache.
    /// </summary>
    public BakeJobKey Key;
    public Mesh TargetMesh;
}
