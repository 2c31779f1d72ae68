/*
 * Gives a pooled ragdoll the look of the character it replaces. Awake builds a bone array in
 * CharacterSkeleton order and puts a SkinnedMeshRenderer, driven by those bones, on SkinsParent.
 * CopyFromCharacter takes materials, a skinned mesh and a colour lookup texture from a
 * MeshAttachmentBaker and registers the mesh with BakeJobCache. ProcessBlock feeds the texture
 * into rendering. OnPoolDestroy gives back the mesh registration and destroys the texture.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class RagdollMeshManager : HurtMonoBehavior, IOnChildRenderReceiver
{
    public Skeleton CharacterSkeleton;
    public Transform SkinsParent;
    public Rigidbody Rigidbody;
    public Transform CameraFocus;

    [SerializeField]
    private Transform[] _bones;

    /// <summary>
    /// Only set here and never read in this class.
    /// </summary>
    private bool _firstRagdollMeshUse = false;
    private SkinnedMeshRenderer _skinnedRenderer;
    private Texture2D _customColors;
    /// <summary>
    /// True while this component holds a BakeJobCache registration for the current mesh.
    /// </summary>
    private bool _teardownMesh;

    public void Awake()
    {
        InitializeSkeleton();
        _skinnedRenderer = SkinsParent.gameObject.GetOrAddComponent<SkinnedMeshRenderer>(); // force this otherwise PrefabPool gets confused
        // The renderer shows nothing until CopyFromCharacter assigns a mesh.
        _skinnedRenderer.sharedMesh = null;
        _skinnedRenderer.bones = _bones;
        SkinsParent.gameObject.GetOrAddComponent<ChildOnRender>();
        SkinsParent.gameObject.GetOrAddComponent<AmplifyMotionObject>();

        if (Rigidbody == null)
        {
            // prefab sometimes has missing rigidbody, lets see if we can find one still
            Debug.LogWarningFormat(this, "{0}.RagdollMeshManager.Rigidbody was null!", name);
            Rigidbody = GetComponentInChildren<Rigidbody>();
            if (Rigidbody == null)
            {
                // something is wrong
                Debug.LogErrorFormat(this, "{0}.RagdollMeshManager.Rigidbody was unable to find a rigidbody, please check prefab configuration.", name);
                return;
            }
        }

        // Raises the angular velocity limit so strong impacts can spin the body quickly.
        Rigidbody.maxAngularVelocity = 500f;
    }

    [ContextMenu("Init Skeleton Bone Refs")]
    private void InitializeSkeleton()
    {
        // Builds only when the serialized array is empty, so bones found through the context menu
        // are kept.
        if (_bones == null || _bones.Length == 0)
        {
            List<Transform> listBones = new List<Transform>();
            for (int i = 0; i < CharacterSkeleton.Bones.Length; i++)
            {
                Transform bone = transform.FindDeepChild(CharacterSkeleton.Bones[i].Name);
                if (bone != null)
                {
                    listBones.Add(bone);
                }
                else
                {
                    // A missing bone is stored as null rather than skipped, which keeps each array
                    // index equal to its index in the skeleton and in the mesh's bone weights.
                    listBones.Add(null);
                }
            }
            _bones = listBones.ToArray();
        }
    }

    public void CopyFromCharacter(MeshAttachmentBaker baker)
    {
        // A mesh baked for a different skeleton would bind to the wrong bones, so it is rejected
        // with no change to the renderer.
        if (baker.Skeleton != CharacterSkeleton)
        {
            Debug.LogError("Skeleton of ragdoll doesn't match character");
            return;
        }

        _skinnedRenderer.sharedMaterials = baker.GetSkinnedMaterials();

        Mesh mesh = baker.GetSkinnedMesh(true);
        // The old mesh is deregistered before the new one is registered, so each registration is
        // paired with one deregistration.
        if (_skinnedRenderer.sharedMesh != null)
        {
            BakeJobCache.DeregisterMeshReference(_skinnedRenderer.sharedMesh);
        }
        _skinnedRenderer.sharedMesh = mesh;
        if (mesh != null)
        {
            BakeJobCache.RegisterMeshReference(mesh);
            _teardownMesh = true;
            // Local bounds come from the mesh, so culling fits the new shape.
            _skinnedRenderer.localBounds = mesh.bounds;
        }
        _customColors = baker.GetCustomColorLookup();
    }

    /// <summary>
    /// Sets _ColorTex only when a colour lookup was copied; otherwise the block is left unchanged.
    /// </summary>
    public void ProcessBlock(MaterialPropertyBlock block)
    {
        if (_customColors != null)
        {
            block.SetTexture("_ColorTex", _customColors);
        }
    }

    public void SetCustomisation(PlayerMeshSetup config)
    {

    }

    /// <summary>
    /// Deregisters only a mesh that CopyFromCharacter registered. The colour texture is destroyed
    /// here, so this component owns the texture it received from the baker.
    /// </summary>
    public void OnPoolDestroy()
    {
        if (_teardownMesh && _skinnedRenderer.sharedMesh != null)
        {
            BakeJobCache.DeregisterMeshReference(_skinnedRenderer.sharedMesh);
            _skinnedRenderer.sharedMesh = null;
        }
        _teardownMesh = false;
        if (_customColors != null)
        {
            Destroy(_customColors);
        }
    }
}
