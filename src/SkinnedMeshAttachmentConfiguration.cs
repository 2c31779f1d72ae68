/*
 * Asset describing a mesh attachment: up to three LOD meshes, the textures and flags used to build
 * its uber-shader materials, the characters it fits and a collider builder. Unity does not
 * serialize the polymorphic collider builder directly. Instead, the serialization callbacks store
 * its type name and JSON in ColliderJSON and rebuild it on load. On clients, one material per
 * custom colour mask is built by GenerateMaterialVariants or supplied through AddMaterial, and
 * GetMaskIndex turns a mask into the index GetMaterial expects. Headless builds release the
 * textures after proxy resolution, and servers always get a null material.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using Frankfort.Threading;
using Object = UnityEngine.Object;

[HurtDBPublish]
[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "SkinnedMeshAttachmentConfiguration", menuName = "MeshAttachments/Skinned Mesh Attachment Configuration")]
public class SkinnedMeshAttachmentConfiguration : ScriptableObject, ISerializationCallbackReceiver, IPreBuildStep, IPostBuildStep,
    IPostProxyResolutionCallback
{
    private const string MESH_ATTACHMENT_PATH = "Assets/RuntimeConfiguration/MeshAttachments/";

    [LocalizationKey]
    public string LocalizationKey;

    public Material OverrideMaterial;

    public Skeleton Skeleton;

    public Character[] CompatibleCharacters;
    public float OcclusionStrength = 1.0f;
    public bool SaturateColors;
    public float AlphaCutoff = 0.5f;

    public int CustomColorPixelIndex;
    public Texture2D Albedo;
    public Texture2D Specular;
    public Texture2D Normal;
    public List<Texture2D> CustomColorMasks;
    public Texture2D Occlusion;
    public bool UseEmission;
    public Texture2D EmissionMap;
    [ColorUsage(false, true, 0f, 8f, 0.125f, 3f)] public Color EmissionColor;
    public bool DrawBackfaces;
    public bool UseGPUInstancing;

    /// <summary>
    /// Indexed by mask: entry 0 uses the first mask and entry i uses mask i when built by
    /// GenerateMaterialVariants.
    /// </summary>
    private List<Material> _materials;

    /// <summary>
    /// Holds the collider builder's type name and JSON so the builder survives Unity serialization.
    /// </summary>
    [HideInInspector] public DerivedComponentJsonDataRow ColliderJSON;

    [SerializeField]
    private MeshAttachment _meshAttachmentHigh;

    [SerializeField]
    private MeshAttachment _meshAttachmentMed;

    [SerializeField]
    private MeshAttachment _meshAttachmentLow;

    public Color[] DefaultCustomColors;

    /// <summary>
    /// Rebuilt from ColliderJSON after deserialization; defaults to an automatic box collider
    /// builder.
    /// </summary>
    [System.NonSerialized]
    [AllowDerived]
    public ColliderBuilder Collider = new AutoBoxColliderBuilder();
    
    public MeshAttachment GetAttachmentForLOD(ELODState lodLevel)
    {
        // Missing LODs fall back to the next more detailed one: Low tries Low, Medium, then High;
        // Medium tries Medium then High; any other value gives null.
        switch (lodLevel)
        {
            case ELODState.Low:
                if (_meshAttachmentLow != null)
                {
                    return _meshAttachmentLow;
                }

                if (_meshAttachmentMed != null)
                {
                    return _meshAttachmentMed;
                }

                return _meshAttachmentHigh;
            case ELODState.Medium:
                if (_meshAttachmentMed != null)
                {
                    return _meshAttachmentMed;
                }

                return _meshAttachmentHigh;
            case ELODState.High:
                return _meshAttachmentHigh;
        }

        return null;
    }
    
    public Material GetMaterial(int maskIndex)
    {
        if (uLink.Network.isServer)
        {
            return null;
        }

        if (OverrideMaterial != null)
        {
            return OverrideMaterial;
        }

        // Materials must have been built before this is called; the error log is dispatched to the
        // main thread through Loom.
        if (_materials == null)
        {
            Loom.DispatchToMainThread(() => Debug.LogError($"{name}._materials was null, returning null material", this), false, true);

            return null;
        }

        // maskIndex must be below the number of materials; GetMaskIndex returns an index into
        // CustomColorMasks, which matches this list when GenerateMaterialVariants built it.
        return _materials[maskIndex];
    }

    public void OnBeforeSerialize()
    {
        if (Collider != null)
        {
            // The concrete type's assembly-qualified name is stored with the JSON so
            // OnAfterDeserialize can rebuild the same subclass.
            ColliderJSON = new DerivedComponentJsonDataRow()
            {
                AssemblyQualifiedName = Collider.GetType().AssemblyQualifiedName
            };
            ColliderJSON.JsonText = JSONSerializer.Serialize(Collider.GetType(), Collider, false, ColliderJSON.SerializedObjects);
        }
        else
        {
            // A null builder records only the base type name, with no JSON text.
            ColliderJSON = new DerivedComponentJsonDataRow()
            {
                AssemblyQualifiedName = typeof(ColliderBuilder).AssemblyQualifiedName,
            };
        }
    }

    public void OnAfterDeserialize()
    {
        // Assets with no stored type fall back to the default automatic box builder.
        if (ColliderJSON == null || string.IsNullOrEmpty(ColliderJSON.AssemblyQualifiedName))
        {
            Collider = new AutoBoxColliderBuilder();
        }
        else
        {
            Collider = (ColliderBuilder) JSONSerializer.Deserialize(Type.GetType(ColliderJSON.AssemblyQualifiedName), ColliderJSON.JsonText, ColliderJSON.SerializedObjects);
        }
    }

    public void OnPrebuild()
    { }

    public void OnPostPrebuild()
    {
    }

    public void OnPostbuild()
    { }

    public void OnPostPostbuild()
    {
    }

    public bool IsCompatible(Character character)
    {
        // A configuration with no compatible characters is logged as an error and matches no
        // character.
        if (CompatibleCharacters == null || CompatibleCharacters.Length < 1)
        {
            Debug.LogError($"Configuration {name} had no compatible characters", this);
            return false;
        }

        for (var i = 0; i < CompatibleCharacters.Length; i++)
        {
            if (CompatibleCharacters[i] == character)
            {
                return true;
            }
        }

        return false;
    }
    
    public int GetMaxVerts()
    {
        // Vertex count of the high LOD, or 0 when it is not assigned.
        return _meshAttachmentHigh == null ? 0 : _meshAttachmentHigh.Verts.Length;
    }

    public void AddMaterial(Material material)
    {
        // Each material added here takes the next index, so call order decides which mask index it
        // serves.
        if (_materials == null)
        {
            _materials = new List<Material>();
        }
        
        _materials.Add(material);
    }

    public void OnPostProxyResolution()
    {
        // Only headless builds drop their render data; the textures and override material are
        // destroyed and the fields nulled once proxies are resolved.
        if (!GameManager.Instance.HeadlessBuild)
        {
            return;
        }

        OverrideMaterial.TryDestroyImmediate();
        OverrideMaterial = null;

        if (CustomColorMasks != null)
        {
            for (int i = 0; i < CustomColorMasks.Count; i++)
            {
                CustomColorMasks[i].TryDestroyImmediate();
            }

            CustomColorMasks = null;
        }
        
        Albedo.TryDestroyImmediate();
        Albedo = null;
        Occlusion.TryDestroyImmediate();
        Occlusion = null;
        Specular.TryDestroyImmediate();
        Specular = null;
        Normal.TryDestroyImmediate();
        Normal = null;
    }

    public static void RegisterUberMaterialKeys()
    {
        if (uLink.Network.isServer)
        {
            return;
        }
        
        // Registers every configuration in the runtime DB with the material manager; servers skip
        // this because GetMaterial never returns materials there.
        var candidates = RuntimeHurtDB.Instance.GetAll<SkinnedMeshAttachmentConfiguration>();
        for (int i = 0; i < candidates.Count; i++)
        {
            MeshAttachmentMaterialManager.RegisterForMaterials(candidates[i]);
        }
    }
    
    protected void GenerateMaterialVariants()
    {
        // An override material replaces all variants, so none are generated.
        if (OverrideMaterial != null)
        {
            return;
        }

        var material = GenerateMaterial();
        if (material == null)
        {
            Debug.LogWarning($"Couldn't create material for {name}, skipping variant creation");
            return;
        }
        
        _materials = new List<Material>();
        _materials.Add(material);

        // Index 0 is the base material with mask 0; each further mask gets a copy with its own
        // _HSBMask, so three masks give three materials. CustomColorMasks must be non-null here.
        for (int i = 1; i < CustomColorMasks.Count; i++)
        {
            var variant = Object.Instantiate(material);
            variant.SetTexture("_HSBMask", CustomColorMasks[i]);
            _materials.Add(variant);
        }
    }

    public int GetMaskIndex(MeshAttachmentMask mask)
    {
        // With fewer than two masks only index 0 can exist, so it is returned directly.
        if (mask == null || CustomColorMasks == null || CustomColorMasks.Count < 2)
        {
            return 0;
        }

        // Masks are checked in CustomColorMasks order, so the first of this configuration's masks
        // that the given mask supports wins; with no match the result is 0.
        for (int i = 0; i < CustomColorMasks.Count; i++)
        {
            for (int j = 0; j < mask.SupportedMasks.Count; j++)
            {
                if (CustomColorMasks[i] == mask.SupportedMasks[j])
                {
                    return i;
                }
            }
        }

        return 0;
    }

    protected Material GenerateMaterial()
    {
        // Backface drawing selects the backface uber shader; if the runtime asset manager has not
        // resolved it, no material is made.
        Shader shader = DrawBackfaces ? RuntimeAssetManager.Instance.UberWithBackface : RuntimeAssetManager.Instance.UberShader;
        if (shader == null)
        {
            Debug.LogWarning($"Couldn't resolve shader on {name}, returning null material");
            return null;
        }

        var material = new Material(shader);
        
        if (UseGPUInstancing)
        {
            material.enableInstancing = true;
        }

        if (SaturateColors)
        {
            material.EnableKeyword("SATURATE");
        }

        if (UseEmission)
        {
            material.EnableKeyword("EMISSION");
        }
        
        material.SetTexture("_MainTex", Albedo);
        material.SetTexture("_SpecMap", Specular);
        material.SetTexture("_BumpMap", Normal);
        material.SetTexture("_Occlusion", Occlusion);
        material.SetTexture("_EmissionMap", EmissionMap);
        material.SetColor("_EmissionColor", EmissionColor);
        material.SetFloat("_OcclusionStrength", OcclusionStrength);
        material.SetFloat("_Cutoff", AlphaCutoff);

        // The first mask goes on the base material; GenerateMaterialVariants swaps in the others
        // for later indices.
        if (CustomColorMasks != null && CustomColorMasks.Count > 0)
        {
            material.SetTexture("_HSBMask", CustomColorMasks[0]);
        }

        return material;
    }

    public string GetLocalizationKey()
    {
        // Falls back to the asset name when no key is set.
        return string.IsNullOrEmpty(LocalizationKey) ? name : LocalizationKey;
    }

    public string DumpDeets()
    {
        return $"High null: {_meshAttachmentHigh == null}";
    }
}
