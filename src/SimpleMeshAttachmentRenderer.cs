/*
 * On Awake, bakes the listed static attachment configurations into renderers, submitting one
 * MeshCombiner job per LOD level, and wires those renderers into a LODGroup. The High level is
 * always baked onto this object. Medium and Low each get a child object only when some
 * configuration supplies a different attachment for that level. When each job completes, its
 * renderer's materials are replaced with copies carrying Color1 to Color3. With SkipLODConfig set,
 * only the High bake happens and no LODGroup is configured.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[SDKScript()]
public class SimpleMeshAttachmentRenderer : HurtMonoBehavior
{
    public List<StaticMeshAttachmentConfiguration> Configs = new List<StaticMeshAttachmentConfiguration>();

    [Range(0f, 1f)]
    public float MediumLODThreshold = 0.15f;
    [Range(0f, 1f)]
    public float LowLODThreshold = 0.02f;
    [Range(0f, 1f)]
    public float CullThreshold = 0.01f;

    public Color Color1;
    public Color Color2;
    public Color Color3;

    public bool SkipLODConfig;

    private LODGroup _lodGroup;

    private GameObject _mediumLodGO;
    private GameObject _lowLodGO;

    public void Awake()
    {
        Invalidate();
    }

    /// <summary>
    /// Returns the renderer as soon as the job is submitted, so the LODGroup may reference
    /// renderers whose mesh and materials arrive later.
    /// </summary>
    private MeshRenderer BakeRendererForLodLevel(GameObject targetObj, ELODState lodLevel)
    {
        targetObj.GetOrAddComponent<MeshFilter>();

        MeshRenderer mr = targetObj.GetOrAddComponent<MeshRenderer>();
        MeshRenderReference baker = new MeshRenderReference(targetObj);

        BakeJob c = MeshCombiner.CreateJob(baker, lodLevel, new Mesh());
        for (int i = 0; i < Configs.Count; i++)
        {
            c.AddToJob(Configs[i]);
        }

        // The callback captures this particular baker, so completion recolors only that object's
        // renderer.
        c.OnJobComplete = () => OnRenderJobComplete(baker);

        MeshCombiner.SubmitJob(c);

        return mr;
    }

    private void OnRenderJobComplete(MeshRenderReference renderRef)
    {
        if (renderRef != null)
        {
            Renderer rend = renderRef.GetGameObject().GetComponent<Renderer>();
            var rendMaterials = rend.sharedMaterials;
            if (rendMaterials == null || rendMaterials.Length == 0)
            {
                UnityEngine.Debug.LogError($"{name} was instantiated without materials, something went wrong");
                return;
            }

            for (int i = 0; i < rendMaterials.Length; i++)
            {
                Material origMat = rendMaterials[i];
                // Each renderer gets its own copy, so the colors set below do not alter the shared
                // material that other renderers use.
                Material newMat = Instantiate(origMat);
                newMat.SetColor("_Color1", Color1);
                newMat.SetColor("_Color2", Color2);
                newMat.SetColor("_Color3", Color3);
                newMat.EnableKeyword("EXPLICIT_COLOR");

                rendMaterials[i] = newMat;
            }

            rend.sharedMaterials = rendMaterials;

            //force recomputation in case our pixel level color settings changed the mesh bounds
            if (_lodGroup)
            {
                // Bounds are recalculated again here because the job may finish after Invalidate
                // has already set up the group.
                _lodGroup.RecalculateBounds();
            }
        }
    }

    public void Invalidate()
    {
        if (Configs.IsNullOrEmpty())
        {
            return;
        }

        // Comparisons are by reference. Medium counts as different when it differs from High,
        // while Low is compared with Medium, not with High.
        bool hasDifferentMid = false;
        bool hasDifferentLow = false;
        foreach (StaticMeshAttachmentConfiguration smac in Configs)
        {
            MeshAttachment highLod = smac.GetAttachmentForLOD(ELODState.High);
            MeshAttachment midLod = smac.GetAttachmentForLOD(ELODState.Medium);
            MeshAttachment lowLod = smac.GetAttachmentForLOD(ELODState.Low);

            if (highLod != midLod)
            {
                hasDifferentMid = true;
            }
            if (lowLod != midLod)
            {
                hasDifferentLow = true;
            }
        }

        MeshRenderer mrHigh = BakeRendererForLodLevel(gameObject, ELODState.High);

        if (SkipLODConfig)
        {
            return;
        }

        MeshRenderer mrMed = null;
        if (hasDifferentMid)
        {
            // The child object is reused across Invalidate calls, and its transform is reset so it
            // sits exactly over this object.
            if (!_mediumLodGO)
            {
                _mediumLodGO = new GameObject($"{gameObject.name}_Lod1");
            }
            _mediumLodGO.transform.parent = transform;
            _mediumLodGO.transform.localPosition = Vector3.zero;
            _mediumLodGO.transform.localRotation = Quaternion.identity;
            _mediumLodGO.transform.localScale = Vector3.one;

            mrMed = BakeRendererForLodLevel(_mediumLodGO, ELODState.Medium);
        }

        MeshRenderer mrLow = null;
        if (hasDifferentLow)
        {
            if (!_lowLodGO)
            {
                _lowLodGO = new GameObject($"{gameObject.name}_Lod2");
            }
            _lowLodGO.transform.parent = transform;
            _lowLodGO.transform.localPosition = Vector3.zero;
            _lowLodGO.transform.localRotation = Quaternion.identity;
            _lowLodGO.transform.localScale = Vector3.one;

            mrLow = BakeRendererForLodLevel(_lowLodGO, ELODState.Low);
        }

        _lodGroup = gameObject.GetOrAddComponent<LODGroup>();

        // When only Low differs, no medium renderer exists, so the High LOD is used down to
        // LowLODThreshold and the low bake down to CullThreshold.
        LOD[] lods = null;
        // Three levels: High, then Medium below MediumLODThreshold, then Low below
        // LowLODThreshold, and culled below CullThreshold.
        if (mrMed && mrLow)
        {
            lods = new[]
            {
                new LOD(MediumLODThreshold, new[] {mrHigh}), 
                new LOD(LowLODThreshold, new[] {mrMed}), 
                new LOD(CullThreshold, new[] {mrLow})
            };
        }
        else if (mrMed)
        {
            // With only Medium present, the Medium bake stays visible down to CullThreshold.
            lods = new[]
            {
                new LOD(MediumLODThreshold, new[] {mrHigh}), 
                new LOD(CullThreshold, new[] {mrMed})
            };
        }
        else if (mrLow)
        {
            lods = new[]
            {
                new LOD(LowLODThreshold, new[] {mrHigh}), 
                new LOD(CullThreshold, new[] {mrLow})
            };
        }
        else
        {
            // With no separate levels, only High is used and it is culled below CullThreshold.
            lods = new[]
            {
                new LOD(CullThreshold, new[] {mrHigh})
            };
        }

        ValidateLODs(ref lods);

        _lodGroup.SetLODs(lods);
        _lodGroup.RecalculateBounds();
    }

    /// <summary>
    /// Forces the transition heights to decrease strictly, starting below 1. For example, heights
    /// 0.15, 0.2, 0.01 become 0.15, 0.14, 0.01.
    /// </summary>
    private void ValidateLODs(ref LOD[] lods)
    {
        float prevThreshold = 1f;
        for (var i = 0; i < lods.Length; i++)
        {
            // LOD is a struct, so the adjusted copy must be written back into the array.
            var lodRef = lods[i];
            if (lodRef.screenRelativeTransitionHeight >= prevThreshold)
            {
                lodRef.screenRelativeTransitionHeight = prevThreshold - 0.01f;
                lods[i] = lodRef;
            }

            prevThreshold = lodRef.screenRelativeTransitionHeight;
        }
    }
}
