/*
 * Builds a character's visible meshes from attachment configurations and gives each colourable
 * attachment a small strip of a shared 32x32 colour lookup texture. AddAttachment and
 * RemoveAttachment sort configurations into one skinned group or into per-bone static groups, and
 * they claim or free pixel slots. Update calls Invalidate every frame. Invalidate submits
 * MeshCombiner jobs for dirty groups and writes dirty colours into the texture. It does nothing
 * while the LOD state is Off or Uninitialized, so SetLOD must be called after Awake or Clear
 * before anything bakes. Each submitted job raises BakeJobCount, and its completion callback
 * lowers it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
public class MeshAttachmentBaker : HurtMonoBehavior, IOnChildRenderReceiver
{
    public bool DebugMode;

    public const int CUSTOM_COLOR_RESOLUTION = 32;
    
    /// <summary>
    /// Pixel slots already claimed in the colour texture, stored as y * 32 + x. An attachment uses
    /// three neighbouring pixels that start at its slot.
    /// </summary>
    private HashSet<int> _activePixelIndicies = new HashSet<int>();

    /// <summary>
    /// Holds every non-static configuration; all of them are combined into the one
    /// SkinnedMeshRenderer under SkinsTransform.
    /// </summary>
    private MeshOutputGroup _skinnedBakeGroup = new MeshOutputGroup();
    /// <summary>
    /// Static configurations grouped by target bone index; each group becomes one combined mesh on
    /// that bone's GameObject.
    /// </summary>
    private Dictionary<int, MeshOutputGroup> _staticBakeGroups = new Dictionary<int, MeshOutputGroup>();

    /// <summary>
    /// Stays null on a server, because CreateNewCustomColorTexture returns early there; BakeColors
    /// also returns early on a server, so it never writes to the null texture.
    /// </summary>
    private Texture2D _customColors;

    private Dictionary<MeshAttachment, ColliderBuilder> __builders;
    
    [HideInInspector,SerializeField]
    private Matrix4x4[] _bindPoses;
    [SerializeField]
    private Transform[] _bones;
    public Skeleton Skeleton;
    
    private bool _renderersDisabled;
    private SkinnedRenderReference _skinnedRenderReference;
    /// <summary>
    /// Keyed by bone transform, so these entries lose their meaning whenever the skeleton's
    /// transforms are destroyed or rebuilt.
    /// </summary>
    private Dictionary<Transform, MeshRenderReference> _staticRendererLookup = new Dictionary<Transform, MeshRenderReference>();

    public Transform SkinsTransform;
    public Transform SkeletonRoot;
    private ELODState _lodState;
    private float _tooManyJobsTimer;
    private static float _tooManyJobsMsgCooldown = 5f;

    public Action OnBakeComplete;
    public int BakeJobCount { get; private set; }

    public Action<MaterialPropertyBlock> OnProcessMaterialBlock;

    /// <summary>
    /// Drops all attachment data and pixel claims but keeps the renderer references. A full clear
    /// also forgets the static renderers. Resetting the LOD state to Uninitialized stops Invalidate
    /// until SetLOD is called again.
    /// </summary>
    public void Clear(bool fullClear = false)
    {
        _activePixelIndicies.Clear();
        
        foreach(KeyValuePair<int,MeshOutputGroup> kvp in _staticBakeGroups)
         {
            kvp.Value.Clear();
         }
        
        _skinnedBakeGroup.Clear();
        
        foreach (KeyValuePair<Transform, MeshRenderReference> kvp in _staticRendererLookup)
        {
            kvp.Value.Clear();
        }
        if (fullClear)
            _staticRendererLookup.Clear();

        if(_skinnedRenderReference != null)
            _skinnedRenderReference.Clear();

        _lodState = ELODState.Uninitialized;
    }

    /// <summary>
    /// Set as each job's OnJobComplete, so it should run exactly once for each BakeJobCount++ done
    /// in BakeStatic or BakeSkins.
    /// </summary>
    private void InternalBakeComplete()
    {
        BakeJobCount--;
        if (BakeJobCount < 0)
            Debug.LogError("IsBaking < 0!");
        if (OnBakeComplete != null)
            OnBakeComplete();
    }
    
    /// <summary>
    /// Binds the colour lookup texture under _ColorTex, when one exists, and then lets subscribers
    /// add their own properties to the same block.
    /// </summary>
    public void ProcessBlock(MaterialPropertyBlock block)
    {
        if (_customColors != null)
            block.SetTexture("_ColorTex", _customColors);

        if (OnProcessMaterialBlock != null)
            OnProcessMaterialBlock(block);
    }

    /// <summary>
    /// Setting the skeleton that is already assigned is a no-op; otherwise the old bone hierarchy
    /// is torn down before the new one is built.
    /// </summary>
    public void SetSkeleton(Skeleton skeleton, bool centerSkeleton = false)
    {
        if (skeleton == Skeleton)
            return;

        if (Skeleton != null && _bones != null && _bones.Length > 0)
        {
            //Destroy skeleton root transforms,it will clean up all children as well
            for (int i = 0; i < Skeleton.Bones.Length; i++)
            {
                if (Skeleton.Bones[i].ParentIndex == -1)
                {
                    DestroyImmediate(_bones[i].gameObject);
                }
            }
            _bones = null;
            // The static renderers live on the old bone GameObjects that were just destroyed, so
            // their lookup entries are dropped.
            _staticRendererLookup.Clear();
        }

        Skeleton = skeleton;
        SkeletonRoot = null;
        // Nulling these forces InitializeSkeleton, called through Initialize, to instantiate and
        // search the new skeleton rather than reuse cached arrays.
        _bones = null;
        _bindPoses = null;

        Initialize();

        // Existing attachments must be rebaked against the new bones, so every group is marked
        // dirty; the rebake happens in the next Invalidate.
        _skinnedBakeGroup.DirtyMesh = true;
        foreach (var groupKvp in _staticBakeGroups)
            groupKvp.Value.DirtyMesh = true;

        // put the skeleton back to the origin and identity rotation
        if (centerSkeleton)
        {
            for (int i = 0; i < Skeleton.Bones.Length; i++)
            {
                if (Skeleton.Bones[i].ParentIndex == -1)
                {
                    _bones[i].localPosition = Vector3.zero;
                    _bones[i].localRotation = Quaternion.identity;
                }
            }
        }
    }

    /// <summary>
    /// Builds the bones, then the SkinsTransform child with a SkinnedMeshRenderer bound to those
    /// bones but with no mesh or materials yet. BakeSkins later fills it through
    /// _skinnedRenderReference.
    /// </summary>
    private void Initialize()
    {
        if (Skeleton == null)
            return;
        
        InitializeSkeleton();

        if (SkinsTransform == null)
        {
            SkinsTransform = new GameObject("SkinsTransform").transform;
            SkinsTransform.SetParent(transform);
            SkinsTransform.localPosition = Vector3.zero;
            SkinsTransform.localRotation = Quaternion.identity;
            SkinsTransform.localScale = Vector3.one;
        }

        SkinnedMeshRenderer skin = SkinsTransform.gameObject.GetOrAddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = null;
        skin.bones = _bones;
        skin.sharedMaterials = new Material[0];

        SkinsTransform.gameObject.GetOrAddComponent<ChildOnRender>();

        _skinnedRenderReference = new SkinnedRenderReference(SkinsTransform.gameObject, _bones);
        if (Skeleton.OverrideBounds)
            _skinnedRenderReference.SetBounds(Skeleton.Bounds);

        // The texture is only created when missing, so calling SetSkeleton again keeps the colours
        // already baked.
        if(_customColors == null)
            CreateNewCustomColorTexture();
    }

    private void CreateNewCustomColorTexture()
    {
        if (uLink.Network.isServer)
            return;

        // Point filtering and clamp mean a UV at a pixel centre samples exactly that one texel,
        // with no blending from its neighbours.
        _customColors = new Texture2D(CUSTOM_COLOR_RESOLUTION, CUSTOM_COLOR_RESOLUTION, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Point
        };

        Color[] blackLines = new Color[CUSTOM_COLOR_RESOLUTION * CUSTOM_COLOR_RESOLUTION];
        
        blackLines.Fill(Color.magenta, blackLines.Length);
    }

    public void Awake()
    {
        // Bones are instantiated under this object, so the root is set before Initialize runs.
        SkeletonRoot = transform;
        Initialize();
        // Nothing bakes until an outside caller picks a LOD through SetLOD.
        _lodState = ELODState.Uninitialized;
    }
    
    private void Update()
    {
        CheckPendingJobs();

        // With no skeleton assigned, Initialize never creates the render reference, so there is
        // nothing to bake.
        if (_skinnedRenderReference == null)
            return;
        Invalidate();

    }

    /// <summary>
    /// Warns when more than four bake jobs are outstanding, at most once every five seconds while
    /// the count stays high. Subtracting the cooldown, rather than zeroing the timer, keeps the
    /// time left over. At 60 fps, about 300 frames pass between warnings. The timer resets as soon
    /// as the count drops to four or below.
    /// </summary>
    private void CheckPendingJobs()
    {
        if (BakeJobCount > 4)
        {
            _tooManyJobsTimer += Time.deltaTime;
            if (_tooManyJobsTimer > _tooManyJobsMsgCooldown)
            {
                _tooManyJobsTimer -= _tooManyJobsMsgCooldown;

                Debug.LogWarning(String.Format("MeshAttachmentBaker {0} is waiting on {1} jobs, if this message is spamming the jobs are likely lost", this.name, BakeJobCount), this);
            }
        }
        else
        {
            _tooManyJobsTimer = 0;
        }
    }

    [ContextMenu("build skeleton references")]
    void InitializeSkeleton()
    {
        if (Skeleton == null)
            return;

        // Rebuilds only when some cached piece is missing, so repeat calls from BakeStatic cost
        // nothing once the bones exist.
        if (SkeletonRoot == null || _bones == null || _bones.Length == 0 || _bindPoses == null || _bindPoses.Length == 0)
        {
            SkeletonRoot = transform;
            Skeleton.InstantiateSkeleton(SkeletonRoot);
            List<Transform> bones = new List<Transform>();
            List<Matrix4x4> bindPoses = new List<Matrix4x4>();

            for (int i = 0; i < Skeleton.Bones.Length; i++)
            {
                // Bones are matched by name anywhere under this transform, so duplicate names
                // resolve to whichever one FindDeepChild returns.
                Transform bone = transform.FindDeepChild(Skeleton.Bones[i].Name);

                if (bone != null)
                {
                    bones.Add(bone);
                }
                else
                {
                    Debug.LogError(Skeleton.Bones[i].Name + " not found in skeleton!", gameObject);
                    // Returns before _bones and _bindPoses are assigned, so they keep their
                    // previous values and the next call tries again.
                    return;
                }

                bindPoses.Add(Skeleton.Bones[i].Bindpose);
            }
            _bones = bones.ToArray();
            _bindPoses = bindPoses.ToArray();
        }
    }
    
    /// <summary>
    /// Static configurations go to the group for boneOverride, or to their own TargetBoneIndex when
    /// boneOverride is -1. Any other configuration joins the skinned group. Only configurations
    /// with default colours claim a pixel slot.
    /// </summary>
    public void AddAttachment(SkinnedMeshAttachmentConfiguration config, int maskIndex = 0, int boneOverride = -1)
    {
        if (config == null)
        {
            Debug.LogError("trying to add null MeshAttachmentConfig");
            return;
        }
        
        ExtraMeshAttachmentData extraData;
        MeshOutputGroup usedGroup;
        if(config is StaticMeshAttachmentConfiguration)
        {
            StaticMeshAttachmentConfiguration staticConfig = (StaticMeshAttachmentConfiguration)config;
            int boneIndex = (boneOverride!= -1)? boneOverride : staticConfig.TargetBoneIndex;
            MeshOutputGroup group;
            if (!_staticBakeGroups.TryGetValue(boneIndex, out group))
            {
                group = new MeshOutputGroup();
                _staticBakeGroups.Add(boneIndex, group);
            }
            group.AddAttachment(config);

            extraData = group.Attachments[config];
            extraData.MaskIndex = maskIndex;

            usedGroup = group;
        }
        else
        {
            _skinnedBakeGroup.AddAttachment(config);
            extraData = _skinnedBakeGroup.Attachments[config];
            extraData.MaskIndex = maskIndex;
            usedGroup = _skinnedBakeGroup;
        }

        if (config.DefaultCustomColors != null && config.DefaultCustomColors.Length > 0)
        {
            //copy the master array of custom colors
            for (int i = 0; i < config.DefaultCustomColors.Length; i++)
            {
                // Copies element by element into the ExtraMeshAttachmentData's own array, so later
                // SetColors calls never change the configuration's default colours.
                extraData.Colors[i] = config.DefaultCustomColors[i];
            }
            extraData.DirtyColor = true;

            //if we succesfully added the default index then move on
            if (_activePixelIndicies.Add(config.CustomColorPixelIndex))
                return;

            // The slot is taken by another attachment, so a free slot is chosen. Every vertex then
            // gets that slot's centre UV, which the bake job uses in place of the mesh's own
            // customisation UVs.
            int index = GetFreePixelIndex();
            _activePixelIndicies.Add(index);
            usedGroup.PixelIndexOverrides.Add(config, index);

            Vector2 uv = GetUVForIndex(index);

            int vertCount = config.GetMaxVerts();
            List<Vector2> uvList = new List<Vector2>(vertCount);
            for (int i = 0; i < vertCount; i++)
            {
                uvList.Add(uv);
            }
            usedGroup.CustomUVOverrideLookup.Add(config, uvList);
        }
    }

    /// <summary>
    /// Must be called with the same boneOverride that was used in AddAttachment, or the static
    /// group is not found. In that case usedGroup stays the skinned group for the pixel lookup
    /// below.
    /// </summary>
    public void RemoveAttachment(SkinnedMeshAttachmentConfiguration config, int boneOverride = -1)
    {
        if (config == null)
        {
            Debug.LogError("trying to remove null MeshAttachmentConfig");
            return;
        }

        MeshOutputGroup usedGroup = _skinnedBakeGroup;
        
        if (config is StaticMeshAttachmentConfiguration)
        {
            StaticMeshAttachmentConfiguration staticConfig = (StaticMeshAttachmentConfiguration)config;
            int boneIndex = (boneOverride != -1) ? boneOverride : staticConfig.TargetBoneIndex;
            MeshOutputGroup group;
            if (_staticBakeGroups.TryGetValue(boneIndex, out group))
            {
                group.RemoveAttachment(config);
                usedGroup = group;
            }
        }
        else
        {
            _skinnedBakeGroup.RemoveAttachment(config);
        }

        if (config.DefaultCustomColors != null && config.DefaultCustomColors.Length > 0)
        {
            int pixelIndex;
            //if the config was regassigned a pixel index, remove it
            if (usedGroup.PixelIndexOverrides.TryGetValue(config, out pixelIndex))
            {
                usedGroup.PixelIndexOverrides.Remove(config);
                usedGroup.CustomUVOverrideLookup.Remove(config);
            }
            else
            {
                pixelIndex = config.CustomColorPixelIndex;
            }
            _activePixelIndicies.Remove(pixelIndex);
        }
    }

    /// <summary>
    /// Scans from the top row down, and from the right of each row to the left, in steps of three
    /// pixels so each slot fits the three colours BakeColors writes. The first candidate is 31 * 32
    /// + 27 = 1019, covering pixels 27 to 29 of row 31. The next candidates are 1016, 1013 and so
    /// on down to 992, which is column 0. After that the scan moves to row 30 and starts again at
    /// 987. It returns -1 after row 0 is exhausted.
    /// </summary>
    int GetFreePixelIndex()
    {
        int vertsPerPixel = 2;
        int pixel = 3;
        int paddingPixels = CUSTOM_COLOR_RESOLUTION - vertsPerPixel - pixel;
        int widthIndex = 31;
        int result = widthIndex * CUSTOM_COLOR_RESOLUTION + paddingPixels;

        while (_activePixelIndicies.Contains(result))
        {
            //try the prev 3 pixels
            paddingPixels -= pixel;

            if (paddingPixels < 0)
            {
                widthIndex--;
                if (widthIndex < 0)
                {
                    Debug.LogError("couldn't find a free pixel index, they appear to be all taken!");
                    return -1;
                }
                paddingPixels = CUSTOM_COLOR_RESOLUTION - vertsPerPixel - pixel;
            }
            result = widthIndex * CUSTOM_COLOR_RESOLUTION + paddingPixels;
        }
        return result;
    }

    /// <summary>
    /// Turns a slot index into the UV of its pixel centre. For index 1019, x = 27 and y = 31,
    /// giving (1/64 + 27/32, 1/64 + 31/32) = (0.859375, 0.984375). Invalidate multiplies these by
    /// 32 and floors them, which gives back pixel (27, 31).
    /// </summary>
    Vector2 GetUVForIndex(int index)
    {
        if (index >= 1024)
        {
            Debug.LogWarning(string.Format("pixel index {0} was out of range, could not get UVs\nmax pixel index:{1}", index, 1023));
            return Vector2.zero;
        }

        const float pixelWidth = 1f / 32f;
        const float pixelWidthOffset = pixelWidth / 2f;

        Vector2 uv = new Vector2(pixelWidthOffset + Mathf.FloorToInt(index % CUSTOM_COLOR_RESOLUTION) * pixelWidth, pixelWidthOffset + Mathf.FloorToInt(index / CUSTOM_COLOR_RESOLUTION) * pixelWidth);
        return uv;
    }

    /// <summary>
    /// Finds the configuration in every group, not only the one it was added to, and marks each
    /// matching group for a mesh rebake.
    /// </summary>
    public void SetMask(SkinnedMeshAttachmentConfiguration config, int maskIndex)
    {
        foreach (var kvp in _skinnedBakeGroup.Attachments)
        {
            if (kvp.Key == config)
            {
                kvp.Value.MaskIndex = maskIndex;
                _skinnedBakeGroup.DirtyMesh = true;
            }
        }

        foreach (var kvp in _staticBakeGroups)
        {
            foreach (var meshKvp in kvp.Value.Attachments)
            {
                if (meshKvp.Key == config)
                {
                    meshKvp.Value.MaskIndex = maskIndex;
                    kvp.Value.DirtyMesh = true;
                }
            }
        }
    }

    /// <summary>
    /// The group is found with the same bone rule as AddAttachment. If the configuration is not
    /// present, the call returns silently. Only the first three colour entries are replaced; the
    /// texture is written on the next Invalidate.
    /// </summary>
    public void SetColors(Color32 color1, Color32 color2, Color32 color3, SkinnedMeshAttachmentConfiguration config, int boneOverride = -1)
    {
        if (config == null)
        {
            Debug.LogError("trying to set colors for null MeshAttachmentConfig");
            return;
        }

        if (config is StaticMeshAttachmentConfiguration)
        {
            StaticMeshAttachmentConfiguration staticConfig = (StaticMeshAttachmentConfiguration)config;
            int boneIndex = (boneOverride != -1) ? boneOverride : staticConfig.TargetBoneIndex;
            MeshOutputGroup group;
            ExtraMeshAttachmentData data;
            if (!_staticBakeGroups.TryGetValue(boneIndex, out group) || !group.Attachments.TryGetValue(config, out data))
                return;
            data.Colors[0] = color1;
            data.Colors[1] = color2;
            data.Colors[2] = color3;
            data.DirtyColor = true;
        }
        else
        {
            ExtraMeshAttachmentData data;
            if (!_skinnedBakeGroup.Attachments.TryGetValue(config, out data))
                return;
            data.Colors[0] = color1;
            data.Colors[1] = color2;
            data.Colors[2] = color3;
            data.DirtyColor = true;
        }
    }

    /// <summary>
    /// Marks every attachment's colours dirty, whether or not the new values differ from the old
    /// ones.
    /// </summary>
    public void SetColorsAll(Color32 color1, Color32 color2, Color32 color3)
    {
        foreach(KeyValuePair<SkinnedMeshAttachmentConfiguration,ExtraMeshAttachmentData> kvp in _skinnedBakeGroup.Attachments)
        {
            kvp.Value.Colors[0] = color1;
            kvp.Value.Colors[1] = color2;
            kvp.Value.Colors[2] = color3;
            kvp.Value.DirtyColor = true;
        }

        foreach(KeyValuePair<int,MeshOutputGroup> kvp in _staticBakeGroups)
        {
            foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration, ExtraMeshAttachmentData> group in kvp.Value.Attachments)
            {
                group.Value.Colors[0] = color1;
                group.Value.Colors[1] = color2;
                group.Value.Colors[2] = color3;
                group.Value.DirtyColor = true;
            }
        }
    }

    /// <summary>
    /// Runs every frame from Update. It rebakes dirty meshes and writes dirty colours into the
    /// texture. Mesh bakes are skipped while renderers are disabled, but their dirty flags stay set
    /// so the bake happens after EnableRenderers. Colour writes are not skipped.
    /// </summary>
    [ContextMenu("force invalidate")]
    public void Invalidate()
    {
        bool didColorChange = false;

        //don't rebake if we are off
        if (_lodState == ELODState.Off || _lodState == ELODState.Uninitialized)
            return;

        if(_skinnedBakeGroup.DirtyMesh && !_renderersDisabled)
            BakeSkins();
        
        foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration, ExtraMeshAttachmentData> configDataKvp in _skinnedBakeGroup.Attachments)
        {
            if (configDataKvp.Value.DirtyColor)
            {
                List<Vector2> uvList;
                MeshAttachment attachmentForLod = configDataKvp.Key.GetAttachmentForLOD(ELODState.High);
                if (attachmentForLod == null)
                {
                    Debug.LogError(String.Format("GetAttachmentForLOD(ELODState.High) returned null for config {0} while trying to set custom colors", _skinnedBakeGroup.Attachments.First((kvp) => kvp.Value == configDataKvp.Value).Key.name));
                    configDataKvp.Value.DirtyColor = false;
                    continue;
                }
                // The pixel is taken from the first customisation UV of the high LOD attachment,
                // because every vertex of one attachment shares the same colour pixel; an override
                // UV list, if present, takes its place.
                Vector2 firstUv = attachmentForLod.CustomisationUVs[0];
                if (_skinnedBakeGroup.CustomUVOverrideLookup.TryGetValue(configDataKvp.Key, out uvList))
                {
                    firstUv = uvList[0];
                }
                // UV to pixel coordinate: 0.859375 * 32 = 27.5, which floors to column 27.
                int x = Mathf.FloorToInt(firstUv.x * 32);
                int y = Mathf.FloorToInt(firstUv.y * 32);
                BakeColors(configDataKvp.Value.Colors, x, y, configDataKvp.Value);
                didColorChange = true;
            }
        }

        foreach (KeyValuePair<int, MeshOutputGroup> staticGroupKvp in _staticBakeGroups)
        {
            // Each bone's group is baked independently, so changing one static attachment only
            // rebuilds that bone's mesh.
            if (staticGroupKvp.Value.DirtyMesh && !_renderersDisabled)
                BakeStatic(staticGroupKvp.Key, staticGroupKvp.Value);

            foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration, ExtraMeshAttachmentData> configDataKvp in staticGroupKvp.Value.Attachments)
            {
                if (configDataKvp.Value.DirtyColor)
                {
                    List<Vector2> uvList;
                    MeshAttachment attachmentForLod = configDataKvp.Key.GetAttachmentForLOD(ELODState.High);
                    if (attachmentForLod == null)
                    {
                        Debug.LogError(String.Format("GetAttachmentForLOD(ELODState.High) returned null for config {0} while trying to set custom colors", staticGroupKvp.Value.Attachments.First((kvp) => kvp.Value == configDataKvp.Value).Key.name));
                        configDataKvp.Value.DirtyColor = false;
                        continue;
                    }
                    // Same pixel lookup as the skinned loop above; if reading the override UV
                    // throws, the exception is logged and the pixel falls back to (0, 0).
                    Vector2 firstUv = attachmentForLod.CustomisationUVs[0];
                    if (staticGroupKvp.Value.CustomUVOverrideLookup.TryGetValue(configDataKvp.Key, out uvList))
                    {
                        try
                        {
                            firstUv = uvList[0];
                        }
                        catch (Exception ex)
                        {
                            Debug.Log("throwing exception on " + this.name + "\nconfig:" + configDataKvp.Key.name, this);
                            Debug.LogException(ex);
                            firstUv = Vector2.zero;
                        }
                    }
                    int x = Mathf.FloorToInt(firstUv.x * 32);
                    int y = Mathf.FloorToInt(firstUv.y * 32);
                    BakeColors(configDataKvp.Value.Colors, x, y, configDataKvp.Value);
                    didColorChange = true;
                }
            }
        }

        if (didColorChange && _customColors)
            _customColors.Apply();
    }

    /// <summary>
    /// Combines every attachment in one static group into a fresh mesh on the target bone's
    /// GameObject. The renderer and filter are created the first time that bone is used.
    /// </summary>
    void BakeStatic(int boneIndex, MeshOutputGroup group)
    {
        InitializeSkeleton();

        // Also catches a group key set through boneOverride that does not exist in the current
        // skeleton.
        if (boneIndex < 0 || boneIndex >= _bones.Length)
        {
            Debug.LogErrorFormat("BoneIndex {0} out of range during BakeStatic, maxIndex:{1}, skeleton:{2}", boneIndex, _bones.Length - 1, (Skeleton != null) ? Skeleton.name : "NULL");
            return;
        }

        var attachments = group.Attachments.GetEnumerator();
        MeshRenderReference staticRenderReference;
        if (!_staticRendererLookup.TryGetValue(_bones[boneIndex], out staticRenderReference))
        {
            staticRenderReference = new MeshRenderReference(_bones[boneIndex].gameObject);
            _staticRendererLookup.Add(_bones[boneIndex], staticRenderReference);
            staticRenderReference.Renderer.gameObject.GetOrAddComponent<ChildOnRender>();
        }


        //build mesh
        Mesh staticCombinedMesh = staticRenderReference.Filter.sharedMesh;
        if (staticCombinedMesh != null)
        {
            // The old mesh is released from BakeJobCache before a new one is made, so the cache
            // does not keep a reference to it.
            BakeJobCache.DeregisterMeshReference(staticCombinedMesh);
        }

        staticCombinedMesh = new Mesh();

        // The final argument is true here and false in BakeSkins; this is the only difference
        // between the two CreateJob calls.
        BakeJob job = MeshCombiner.CreateJob(staticRenderReference, _lodState, staticCombinedMesh, true);
        // Holds the job's monitor until the job is fully filled and submitted, so any code that
        // locks the same job waits until it is complete.
        lock (job)
        {
            while (attachments.MoveNext())
            {
                List<Vector2> uvList = null;

                group.CustomUVOverrideLookup.TryGetValue(attachments.Current.Key, out uvList);

                // A null uvList means the attachment keeps its authored customisation UVs.
                job.AddToJob(attachments.Current.Key, attachments.Current.Value.MaskIndex, uvList);
            }

            job.OnJobComplete = InternalBakeComplete;
            BakeJobCount++;

            MeshCombiner.SubmitJob(job);
        }

        // Cleared as soon as the job is submitted, not when it completes, so Invalidate does not
        // submit the same group again every frame while the job runs.
        group.DirtyMesh = false;
    }

    /// <summary>
    /// Rebuilds the single skinned mesh from every skinned attachment, using the skeleton's bind
    /// poses so the result deforms with _bones.
    /// </summary>
    void BakeSkins()
    {
        if (_skinnedRenderReference.Renderer.sharedMesh != null)
        {
            BakeJobCache.DeregisterMeshReference(_skinnedRenderReference.Renderer.sharedMesh);
        }

        var attachments = _skinnedBakeGroup.Attachments.GetEnumerator();
        Mesh skinnedCombinedMesh = new Mesh();

        // Bind poses must be on the mesh before the job fills it, so its vertices bind to the
        // bones in the same order as _bones.
        skinnedCombinedMesh.bindposes = Skeleton.GetBindposes();
        BakeJob job = MeshCombiner.CreateJob(_skinnedRenderReference, _lodState, skinnedCombinedMesh, false);

        lock (job)
        {
            while (attachments.MoveNext())
            {
                List<Vector2> uvList = null;

                _skinnedBakeGroup.CustomUVOverrideLookup.TryGetValue(attachments.Current.Key, out uvList);

                job.AddToJob(attachments.Current.Key, attachments.Current.Value.MaskIndex, uvList);
            }


            job.OnJobComplete = InternalBakeComplete;
            BakeJobCount++;

            MeshCombiner.SubmitJob(job);
        }

        // Grows the renderer's local bounds to include the skeleton's authored bounds, so the
        // renderer is not culled while parts of the mesh move outside its own bounds.
        if (Skeleton.OverrideBounds)
        {
            //encapsulate the bounds so that the mesh bakes inside 
            Bounds baked = _skinnedRenderReference.Renderer.localBounds;
            baked.Encapsulate(Skeleton.Bounds);
            _skinnedRenderReference.Renderer.localBounds = baked;
        }

        _skinnedBakeGroup.DirtyMesh = false;
    }
    
    /// <summary>
    /// Writes a 3x1 block starting at (x, y), one pixel for each of the first three colours, then
    /// uploads it. The dirty flag is only cleared on a client, so on a server it stays set.
    /// </summary>
    void BakeColors(Color32[] colors,int x, int y, ExtraMeshAttachmentData data)
    {
        if (uLink.Network.isServer)
            return;

        // For the slot at (27, 31), this writes pixels 27, 28 and 29 of row 31.
        _customColors.SetPixels32(x, y,3, 1, colors);
        _customColors.Apply();
        data.DirtyColor = false;
    }

    /// <summary>
    /// Index follows Skeleton.Bones order.
    /// </summary>
    public Transform GetBone(int index)
    {
        return _bones[index];
    }

    [ContextMenu("Dump Configs")]
    public void DumpConfigs()
    {
        string output = "Active skinned mesh configs";

        foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration,ExtraMeshAttachmentData> kvp in _skinnedBakeGroup.Attachments)
        {
            output += string.Format("\n{0}",kvp.Key.name);
        }

        output += "\nActive static mesh configs";

        foreach(KeyValuePair<int,MeshOutputGroup> kvp in _staticBakeGroups)
        {
            foreach(KeyValuePair<SkinnedMeshAttachmentConfiguration,ExtraMeshAttachmentData> attachmentKvp in kvp.Value.Attachments)
            {
                output += string.Format("\n{0}", attachmentKvp.Key.name);
            }
        }

        Debug.Log(output);
    }

    [ContextMenu("Dump Renderers")]
    public void DumpRenderers()
    {
        Debug.LogFormat(this, "Dumping Render refs for {0}",name);

        // This reads _skinnedRenderReference without a null check, which holds only after
        // Initialize has run with a skeleton.
        Debug.Log(_skinnedRenderReference.Renderer.name, _skinnedRenderReference.Renderer);

        foreach (KeyValuePair<Transform,MeshRenderReference> kvp in _staticRendererLookup)
        {
            Debug.Log(kvp.Value.Renderer.name, kvp.Value.Renderer);
        }

        Debug.Log("END OF RENDERER DUMP");
    }

    [ContextMenu("Dump active pixel indicies")]
    public void DumpIndicies()
    {
        string dump = "Active pixel indicies";
        foreach (int i in _activePixelIndicies)
        {
            dump += string.Format("\n{0}", i);
        }
        Debug.Log(dump);
    }

    /// <summary>
    /// returns all attachment configs baked in this baker
    /// </summary>
    public List<SkinnedMeshAttachmentConfiguration> GetAllAttachments()
    {
        List<SkinnedMeshAttachmentConfiguration> result = new List<SkinnedMeshAttachmentConfiguration>();

        foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration,ExtraMeshAttachmentData> kvp in _skinnedBakeGroup.Attachments)
        {
            result.Add(kvp.Key);
        }

        foreach(KeyValuePair<int,MeshOutputGroup> kvp in _staticBakeGroups)
        {
            foreach(KeyValuePair<SkinnedMeshAttachmentConfiguration,ExtraMeshAttachmentData> attachmentKvp in kvp.Value.Attachments)
            {
                result.Add(attachmentKvp.Key);
            }
        }

        return result;
    }

    /// <summary>
    /// Only toggles renderer visibility and blocks mesh rebakes in Invalidate; attachments and
    /// colours stay as they are.
    /// </summary>
    public void DisableRenderers()
    {
        if (_renderersDisabled)
            return;

        _skinnedRenderReference.Renderer.enabled = false;

        foreach(KeyValuePair<Transform,MeshRenderReference> kvp in _staticRendererLookup)
        {
            kvp.Value.Renderer.enabled = false;
        }

        _renderersDisabled = true;
    }

    public void EnableRenderers()
    {
        if (!_renderersDisabled)
            return;

        _skinnedRenderReference.Renderer.enabled = true;

        foreach (KeyValuePair<Transform, MeshRenderReference> kvp in _staticRendererLookup)
        {
            kvp.Value.Renderer.enabled = true;
        }

        _renderersDisabled = false;
    }

    /// <summary>
    /// Destroys the colour texture and each static combined mesh. The skinned mesh is only
    /// deregistered from BakeJobCache, not destroyed.
    /// </summary>
    public void OnDestroy()
    {
        if(_customColors != null)
            Destroy(_customColors);

        SkinnedMeshRenderer skin = _skinnedRenderReference.Renderer;

        if (skin.sharedMesh != null)
        {
            BakeJobCache.DeregisterMeshReference(skin.sharedMesh);
        }

        foreach(KeyValuePair<Transform,MeshRenderReference> kvp in _staticRendererLookup)
        {
            if (kvp.Value.Filter != null)
            {
                if(kvp.Value.Filter.sharedMesh != null)
                {
                    Destroy(kvp.Value.Filter.sharedMesh);
                }
            }
        }
    }

    /// <summary>
    /// Return the skinned renderer mesh
    /// </summary>
    public Mesh GetSkinnedMesh(bool forceRebake = true)
    {
        // The flag is assigned, not OR-ed, so passing false also cancels a rebake that was already
        // pending.
        _skinnedBakeGroup.DirtyMesh = forceRebake;
        return _skinnedRenderReference.Renderer.sharedMesh;
    }

    public Material[] GetSkinnedMaterials()
    {
        return _skinnedRenderReference.Renderer.sharedMaterials;
    }

    public Texture2D GetCustomColorLookup()
    {
        // Returns a copy the caller owns, so later colour bakes here do not change it.
        return Instantiate(_customColors) as Texture2D;
    }

    /// <summary>
    /// Hands the current meshes off as standalone display data. Static meshes are cloned and record
    /// their world position, rotation and scale. The skinned mesh is baked in its current pose, and
    /// then detached from its renderer. The returned Lookup still points at the old colour texture;
    /// the baker then creates a new one for itself.
    /// </summary>
    public List<ItemDisplayData> BakeMeshes()
    {
        List<ItemDisplayData> datas = new List<ItemDisplayData>();

        foreach(KeyValuePair<Transform,MeshRenderReference> kvp in _staticRendererLookup)
        {
            MeshRenderReference renderRef = kvp.Value;
            Mesh mesh = renderRef.Filter.sharedMesh;
            if (mesh == null || mesh.vertexCount == 0)
                continue;

            ItemDisplayData data = new ItemDisplayData()
            {
                RenderMesh = mesh.Clone(),
                Materials = renderRef.Renderer.sharedMaterials.ToArray(),
                Lookup = _customColors,
                Position = renderRef.Filter.transform.position,
                Rotation = renderRef.Filter.transform.rotation,
                Scale = renderRef.Filter.transform.lossyScale,
            };

            datas.Add(data);
        }

        if(_skinnedRenderReference.Renderer.sharedMesh != null && _skinnedRenderReference.Renderer.sharedMesh.vertexCount > 0)
        {
            Mesh newMesh = new Mesh();
            _skinnedRenderReference.Renderer.BakeMesh(newMesh);
            // After this the skinned renderer shows nothing until the skinned group is baked
            // again.
            _skinnedRenderReference.Renderer.sharedMesh = null;

            ItemDisplayData data = new ItemDisplayData()
            {
                RenderMesh = newMesh,
                Materials = _skinnedRenderReference.Renderer.sharedMaterials.ToArray(),
                Lookup = _customColors,
            };

            datas.Add(data);
        }


        // Later colour writes go to the new texture, so the texture given to the returned data
        // keeps its colours.
        CreateNewCustomColorTexture();

        return datas;
    }

    [ContextMenu("Force high lod")]
    public void ForceHighLod()
    {
        SetLOD(ELODState.High);
    }

    /// <summary>
    /// Setting the current state again does nothing. Any change marks every group dirty, so the
    /// next Invalidate rebakes at the new LOD. Renderers are hidden for Off and Uninitialized and
    /// shown for every other state.
    /// </summary>
    public void SetLOD(ELODState lod)
    {
        if (DebugMode)
            Debug.LogFormat(this, "set lod to {0}, was {1}", lod, _lodState);
        if (lod == _lodState)
            return;

        _lodState = lod;
        bool disableRenderers = (_lodState == ELODState.Off || _lodState == ELODState.Uninitialized);
        _skinnedBakeGroup.DirtyMesh = true;
        if (_skinnedRenderReference != null)
        {
            if(_skinnedRenderReference.Renderer != null)
                _skinnedRenderReference.Renderer.enabled = !disableRenderers;
        }
        foreach (var staticMeshKvp in _staticRendererLookup)
        {
            staticMeshKvp.Value.Renderer.enabled = !disableRenderers;
        }

        foreach(var groupKvp in _staticBakeGroups)
        {
            groupKvp.Value.DirtyMesh = true;
        }
    }

    [ContextMenu("Optimize")]
    public void TryOptimize()
    {
        // An empty exposed-transform list means Unity keeps no bone transforms as exposed
        // children; DeOptimize restores the full hierarchy.
        AnimatorUtility.OptimizeTransformHierarchy(gameObject, new string[0]);
    }
    [ContextMenu("Deoptimize")]
    public void DeOptimize()
    {
        AnimatorUtility.DeoptimizeTransformHierarchy(gameObject);
    }

    [ContextMenu("Dump Custom Colors")]
    public void DumpCustomColors()
    {
        byte[] bytes = _customColors.EncodeToPNG();
        // The path is relative to the working directory, so the assets/temp folder must already
        // exist.
        System.IO.File.WriteAllBytes("assets/temp/CustomColorDump.png", bytes);
    }

    /// <summary>
    /// Starts from the skinned renderer's world bounds when its mesh has vertices, and then adds
    /// every static renderer that has a mesh. With no skinned mesh, the first static mesh with
    /// vertices replaces the empty starting bounds and the rest are added to it. The count includes
    /// static providers only. For example, a skinned mesh plus two statics reports 2.
    /// </summary>
    public Bounds GetCurrentBounds()
    {
        bool useSkin = _skinnedRenderReference.Renderer.sharedMesh != null && _skinnedRenderReference.Renderer.sharedMesh.vertexCount > 0;
        Bounds bounds = (useSkin) ? _skinnedRenderReference.Renderer.bounds : new Bounds();
        int count = 0;

        foreach (KeyValuePair<Transform, MeshRenderReference> kvp in _staticRendererLookup)
        {
            if(useSkin && kvp.Value.Filter.sharedMesh != null && kvp.Value.Filter.sharedMesh.vertexCount > 0)
            {
                bounds.Encapsulate(kvp.Value.Renderer.bounds);
                count++;
                continue;
            }
            
            if (kvp.Value.Filter.sharedMesh != null && kvp.Value.Filter.sharedMesh.vertexCount > 0)
            {
                bounds = kvp.Value.Renderer.bounds;
                // useSkin now means the bounds have been seeded, so the following static meshes
                // are added to them instead of replacing them.
                useSkin = true;
                count = 1;
            }
        }

        if(DebugMode)
            Debug.LogFormat(this, "{0} baker returning bounds {1} from {2} providers", this.name, bounds, count);

        		return bounds;
    }
}
