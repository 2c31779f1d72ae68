/*
 * Prepares a placeable construction prefab so it can be costed, rendered and blocked against.
 * Initialize runs once: it adds child no-build collider boxes, collects the child mesh colliders
 * and filters except those under KeepObjectsIntact, and sums their triangle counts into the
 * build-limit cost. It also records each filter's renderer so that GetMaterialFromFilter can
 * return a shared material later. Because the no-build boxes are created before the colliders are
 * gathered, their triangles count toward the cost too. On a headless build, the prefab is stripped
 * after proxy resolution.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[HurtDBPublish]
[SDKScript(Full = true)]
public class StaticConstructionAttachment : ConstructionAttachmentBase, IPostProxyResolutionCallback
{
    [NonSerialized]
    public MeshCollider[] MeshColliders;

    [NonSerialized]
    public MeshFilter[] MeshFilters;

    [NonSerialized]
    public EntityFluidEffectKey MinableEffect;

    /// <summary>
    /// Every entry must be distinct and the array non-null, because Initialize builds a dictionary
    /// from it with ToDictionary, which throws on a null source, a null key or a duplicate key.
    /// </summary>
    public GameObject[] KeepObjectsIntact;

    [NonSerialized]
    private bool _isInitialized;

    /// <summary>
    /// Filled by Initialize for each collected filter. It is read by GetMaterialFromFilter, which
    /// refuses to run until _isInitialized is set.
    /// </summary>
    private Dictionary<MeshFilter, MeshRenderer> _meshFilterRenderMapping;

    private const float NobuildShrinkScale = 0.99f;

    private StaticConstructionAttachment()
    {
        _isInitialized = false;
    }

    public override void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        base.Initialize();

        // The flag is set before the no-build children are built, so any later call returns at the
        // top and does not add a second set of NoBuild objects.
        _isInitialized = true;
        BuildNoBuildColliders();

        var intactHashSet = KeepObjectsIntact.ToDictionary(x => x, x => x);

        // Intact objects are matched by their exact GameObject, so components on children of an
        // intact object are still collected.
        MeshColliders = GetComponentsInChildren<MeshCollider>()
            .ToList()
            .Where(x => !intactHashSet.ContainsKey(x.gameObject))
            .ToArray();
        MeshFilters = GetComponentsInChildren<MeshFilter>()
            .ToList()
            .Where(x => !intactHashSet.ContainsKey(x.gameObject))
            .ToArray();

        // The cost is reset to zero here and then gains one unit per triangle. For example, a
        // filter mesh with 36 indices and a collider mesh with 12 indices give 12 + 4 = 16.
        BuildLimitCostConfiguration.Type = EStructureCostType.Structure;
        BuildLimitCostConfiguration.Cost = 0;
        var meshFilters = MeshFilters;
        _meshFilterRenderMapping = new Dictionary<MeshFilter, MeshRenderer>();

        for (var i = 0; i < meshFilters.Length; i++)
        {
            var meshFilter = meshFilters[i];
            _meshFilterRenderMapping.Add(meshFilter, meshFilter.GetComponent<MeshRenderer>());

            if (meshFilter.sharedMesh != null)
            {
                BuildLimitCostConfiguration.Cost += (uint) (meshFilter.sharedMesh.triangles.Length / 3);
            }
        }

        var meshColliders = MeshColliders;
        for (var i = 0; i < meshColliders.Length; i++)
        {
            var collider = meshColliders[i];
            // A collider without a mesh is logged and adds nothing to the cost.
            if (collider.sharedMesh == null)
            {
                Debug.LogError(string.Format("MeshCollider.sharedMesh {0} was null!", collider.name), collider);
            }
            else
            {
                BuildLimitCostConfiguration.Cost += (uint) (collider.sharedMesh.triangles.Length / 3);
            }
        }
    }

    private void BuildNoBuildColliders()
    {
        // Throws when the manager's cube mesh is missing, which aborts Initialize after
        // _isInitialized has already been set.
        if (Singleton<ConstructionManager>.Instance.NoBuildCube == null)
        {
            throw new Exception("ConstructionManager has lost it's reference to the NoBuildCube mesh.");
        }

        var validationConfiguration = GetValidationConfiguration();
        var noBuildVolumes = validationConfiguration.BuildVolumeConfiguration.NoBuildVolumes;
        if (noBuildVolumes == null || noBuildVolumes.Count == 0)
        {
            return;
        }

        for (var i = 0; i < noBuildVolumes.Count; i++)
        {
            var volume = noBuildVolumes[i];
            // Volumes marked DontBake get no collider, but their index i still appears in the
            // names of later volumes.
            if (volume.DontBake)
            {
                continue;
            }

            var noBuildGameObject = new GameObject(string.Format("NoBuild_{0}_{1}", volume.Layer, i));
            noBuildGameObject.transform.SetParent(transform);
            noBuildGameObject.layer = volume.Layer;

            var meshCollider = noBuildGameObject.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = Singleton<ConstructionManager>.Instance.NoBuildCube;
            // The box is sized to 99% of the volume's full size. For example, extents of (1, 2,
            // 0.5) give a scale of (1.98, 3.96, 0.99).
            noBuildGameObject.transform.localScale = noBuildVolumes[i].Bounds.extents*2*NobuildShrinkScale;
            noBuildGameObject.transform.localRotation = noBuildVolumes[i].Rotation;
            noBuildGameObject.transform.localPosition = noBuildVolumes[i].Bounds.center;
        }
    }

    public override StructureProperties GetConstructionProperties()
    {
        return ConstructionConfiguration.PhysicalProperties;
    }

    public override uint GetBuildLimitCost()
    {
        return BuildLimitCostConfiguration.Cost;
    }

    public Material GetMaterialFromFilter(MeshFilter meshFilter)
    {
        if (!_isInitialized)
        {
            Debug.LogError("Not intialized!");
            return null;
        }

        if (meshFilter == null)
        {
            Debug.LogError("Meshfilter was null?");
            return null;
        }

        MeshRenderer renderer = null;

        if (!_meshFilterRenderMapping.TryGetValue(meshFilter, out renderer))
        {
            Debug.LogError("Attempted to get material for " + meshFilter.name + " but it wasn't mapped!", meshFilter);
            return null;
        }

        return renderer.sharedMaterial;
    }

    public EMaterialType GetMaterialType()
    {
        return ConstructionConfiguration.MaterialType;
    }

    #region IPostProxyResolutionCallback Members

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            gameObject.StripPrefabForServer(true);
        }
    }

    #endregion
}
