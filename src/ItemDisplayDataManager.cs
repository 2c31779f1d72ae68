/*
 * Turns item component objects into baked, cached mesh display data, one job per source, pose
 * context and aspect. RequestItemDisplayData first maps that triple to a BakeBuffer that describes
 * the look: pose, mask, mesh config groups and custom colors. If an equal BakeBuffer already has
 * display data in _displayDataCache, the job finishes at once. Otherwise the job is queued, and
 * the ProcessQueue coroutine, advanced from LateUpdate and after each request, bakes it through a
 * per-character MeshAttachmentManager. Two maps, _bufferKeyCache and _objectBufferKeyMapping, must
 * be kept in step with the pooled BakeBuffer instances, and ReleaseBakeBuffer and
 * ClearCacheForItem are what keep them so.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Give me a job, I will bake the requested mesh render data, and give you back references to the data when I'm finished
/// </summary>
public class ItemDisplayDataManager : Singleton<ItemDisplayDataManager>
{
    /// <summary>
    /// Pending jobs, addressed by their (Source, Context, Aspect) key, so the same key is used to
    /// enqueue, cancel and check liveness.
    /// </summary>
    private LinkedListQueue<DisplayDataBakeJob, BakeBufferKey> _bakeQueue = new LinkedListQueue<DisplayDataBakeJob, BakeBufferKey>();

    /// <summary>
    /// Read only in Awake, where it sizes _displayDataCache; changing it later has no effect on the
    /// live cache.
    /// </summary>
    public int CacheSize = 2000;
    /// <summary>
    /// Baked display data keyed by BakeBuffer value equality, so different sources that produce an
    /// equal look share one set of meshes. OnCacheItemRemoved destroys those meshes and releases
    /// the key buffer.
    /// </summary>
    private LimitedDictionary<BakeBuffer, List<ItemDisplayData>> _displayDataCache;
    /// <summary>
    /// Fast path from a (source, context, aspect) key to the BakeBuffer last produced for it, which
    /// lets repeat requests skip ProcessItem.
    /// </summary>
    private Dictionary<BakeBufferKey, BakeBuffer> _bufferKeyCache = new Dictionary<BakeBufferKey, BakeBuffer>();
    /// <summary>
    /// Forward index from a source to every key it has in _bufferKeyCache, used by
    /// ClearCacheForItem to drop them together.
    /// </summary>
    private Dictionary<IItemComponentObject, List<BakeBufferKey>> _objectBufferKeyMapping = new Dictionary<IItemComponentObject, List<BakeBufferKey>>();
    /// <summary>
    /// Reverse index from a buffer to the sources that used it, so releasing a buffer can drop
    /// every key that would still point at it.
    /// </summary>
    private Dictionary<BakeBuffer, List<IItemComponentObject>> _bufferObjectMapping = new Dictionary<BakeBuffer, List<IItemComponentObject>>();

    public int MaxBakeCountPerFrame = 5;

    private List<MeshAttachmentManager> _meshAttachmentManagers = new List<MeshAttachmentManager>();
    private Dictionary<Character, MeshAttachmentManager> _characterManagerLookup = new Dictionary<Character, MeshAttachmentManager>();
    private IEnumerator _processRoutine;

    /// <summary>
    /// Set only while ProcessQueue holds a dequeued job, because such a job is no longer in
    /// _bakeQueue; JobIsAlive checks it.
    /// </summary>
    private DisplayDataBakeJob _currentJob;
    private AutoBoxColliderBuilder _defaultColliderBuilder = new AutoBoxColliderBuilder();

    public List<ItemDisplayData> DefaultDisplayData;
    public BakeBuffer DefaultKey;
    public static bool IsDebug = false;

    /// <summary>
    /// Gates LateUpdate; it is set from game state changes, not from Unity's enabled flag.
    /// </summary>
    private bool _enabled;
    private static ItemRenderManager _renderManager;

    /// <summary>
    /// Value key for one request. Two keys are equal when the context, the source (by Equals) and
    /// the aspect all match.
    /// </summary>
    struct BakeBufferKey
    {
        public readonly EPoseContext Context;
        public readonly IItemComponentObject Source;
        public readonly Coord Aspect;

        public BakeBufferKey(IItemComponentObject source, EPoseContext context, Coord aspect)
        {
            Source = source;
            Context = context;
            Aspect = aspect;
        }

        public bool Equals(BakeBufferKey other)
        {
            return Context == other.Context && Equals(Source, other.Source) && Aspect.Equals(other.Aspect);
        }

        /// <summary>
        /// Mixes the three fields with the multiplier 397. For example, with Context 2, source hash
        /// 10 and aspect hash 3: (2*397)^10 = 794^10 = 784, then 784*397 = 311248, and 311248^3 =
        /// 311251. The unchecked block lets the products wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Context;
                hashCode = (hashCode*397) ^ (Source == null ? 0 : Source.GetHashCode());
                hashCode = (hashCode*397) ^ Aspect.GetHashCode();
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is BakeBufferKey && Equals((BakeBufferKey)obj);
        }

        public override string ToString()
        {
            return $"Source:{(Source == null ? "NULL" : Source.GetNameKey())} Context:{Context} Aspect:{Aspect}";
        }
    }

    /// <summary>
    /// One request for display data. OutputBuffer is filled on completion, and Finished is set on
    /// success, on a cache hit, and when ProcessQueue gives up on the job.
    /// </summary>
    [Pool(100, false)]
    public class DisplayDataBakeJob
    {
        public Coord Aspect;
        public BakeBuffer BakeBuffer;

        public EPoseContext Context;
        public bool Finished = false;
        public List<ItemDisplayData> OutputBuffer = new List<ItemDisplayData>();
        public IItemComponentObject Source;

        /// <summary>
        /// Resets every field, including Finished, BakeBuffer and OutputBuffer, so a pooled
        /// instance can be reused for a new request without stale results.
        /// </summary>
        public void SetData(IItemComponentObject source, EPoseContext context, Coord aspect)
        {
            Aspect = aspect;
            Source = source;
            Context = context;
            Finished = false;
            BakeBuffer = null;
            OutputBuffer.Clear();
        }

        public override string ToString()
        {
            return
                $"Aspect:{Aspect} Context:{Context} Source:{(Source == null ? "NULL" : Source.GetNameKey())} Finished:{(!Finished ? "False" : $"True OutputCount:{OutputBuffer.Count}")}";
        }
    }

    /// <summary>
    /// Describes what a bake needs: pose, mask, mesh config groups and per-group colors. It also
    /// serves as the value key of _displayDataCache. Its hash is computed once by ProcessItem and
    /// cached, so fields changed afterwards do not change the hash.
    /// </summary>
    [Pool(100, false)]
    public class BakeBuffer
    {
        public ItemPoseData Pose;
        public MeshAttachmentMask Mask;

        public List<ColliderBuilder> ColliderBuilders = new List<ColliderBuilder>();
        public List<MeshAttachmentConfigGroup> ConfigGroups = new List<MeshAttachmentConfigGroup>();
        public List<AttachmentColorSet> CustomColors = new List<AttachmentColorSet>();
        /// <summary>
        /// Counts how many times this instance has been cleared; Clear bumps it every time.
        /// </summary>
        public int Generation;
        /// <summary>
        /// Set to 1 when RequestItemDisplayData takes the instance from the pool. ReleaseBakeBuffer
        /// expects it to fall to 0 and logs an error otherwise.
        /// </summary>
        public int CurrentUseCount { get; set; }

        private int _hashCache;
        private int _configGroupCount;
        private int _customColorsCount;

        public override int GetHashCode()
        {
            return _hashCache;
        }

        /// <summary>
        /// Compares the cached hash first, then pose and mask by reference, then the group counts.
        /// It then checks that each of this buffer's groups appears somewhere in the other's list,
        /// so order is ignored. Colors are matched by hash alone. ColliderBuilders and Generation
        /// take no part in equality.
        /// </summary>
        protected bool Equals(BakeBuffer other)
        {
            if (_hashCache != other._hashCache)
            {
                return false;
            }
            if (Pose != other.Pose)
            {
                return false;
            }
            if (Mask != other.Mask)
            {
                return false;
            }
            if (_configGroupCount != other._configGroupCount)
            {
                return false;
            }
            // Quadratic search, chosen to make equality order-independent, matching the
            // order-independent hash built in ProcessItem.
            for (int i = 0; i < ConfigGroups.Count; i++)
            {
                var found = false;
                for (int j = 0; j < other.ConfigGroups.Count; j++)
                {
                    if (ConfigGroups[i] == other.ConfigGroups[j])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            if (_customColorsCount != other._customColorsCount)
            {
                return false;
            }

            for (int i = 0; i < CustomColors.Count; i++)
            {
                var found = false;
                var myHash = CustomColors[i].GetHashCode();
                for (int j = 0; j < other.CustomColors.Count; j++)
                {
                    if (myHash == other.CustomColors[j].GetHashCode())
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the instance to an empty state before it goes back to the pool. An empty buffer
        /// has hash 0 and null pose and mask, which makes it equal to DefaultKey.
        /// </summary>
        public void Clear()
        {
            ColliderBuilders.Clear();
            ConfigGroups.Clear();
            CustomColors.Clear();
            Pose = null;
            Mask = null;
            Generation++;
            _hashCache = 0;
            _configGroupCount = 0;
            _customColorsCount = 0;
        }

        /// <summary>
        /// Fills the lists from the item and its nested items, then hashes them. Nested items call
        /// back into this method, so the hash is recomputed after each level, and the outermost
        /// call runs last and leaves the final value. Pose is hashed here, so it must be set before
        /// this call, as RequestItemDisplayData does.
        /// </summary>
        public void ProcessItem(IItemComponentObject item, EPoseContext context, IItemComponentObject rootItem)
        {
            ProcessItemInternal(item, context, rootItem);

            _hashCache = (ConfigGroups == null ? 0 : ConfigGroups.GetOrderIndependentHashCode());
            _hashCache = (_hashCache*397) ^ (CustomColors == null ? 0 : CustomColors.GetOrderIndependentHashCode());
            _hashCache = (_hashCache*397) ^ (Pose == null ? 0 : Pose.GetHashCode());
            _hashCache = (_hashCache*397) ^ (Mask == null ? 0 : ((object)Mask).GetHashCode());

            // Stored apart from the lists so Equals can reject on a count mismatch before its
            // nested loops.
            _configGroupCount = ConfigGroups.Count;
            _customColorsCount = CustomColors.Count;
        }

        /// <summary>
        /// Shared static scratch lists, which avoid allocation on every call. Every call of
        /// ProcessItemInternal, including the nested calls, clears them.
        /// </summary>
        private static List<ItemComponentDisplayDataMeshAttachments> _displayDataComponentCache = new List<ItemComponentDisplayDataMeshAttachments>();
        private static List<MeshAttachmentConfigGroup> _tempAttachmentcache = new List<MeshAttachmentConfigGroup>();

        private void ProcessItemInternal(IItemComponentObject item, EPoseContext context, IItemComponentObject rootItem)
        {
            _displayDataComponentCache.Clear();
            _tempAttachmentcache.Clear();

            var components = item.GetComponents(_displayDataComponentCache);
            var foundContext = false;
            for (int i = 0; i < components.Count; i++)
            {
                var c = components[i];
                // A component counts when it has no context filter or when its context matches.
                // All matching components add their groups, not just the first.
                if (!c.FilterByContext || context == c.Context)
                {
                    foundContext = true;
                    _tempAttachmentcache.AddRange(c.MeshAttachmentGroups);
                }
            }
            // When no display component matched the context, the plain mesh attachments component
            // supplies the groups instead.
            if (!foundContext)
            {
                var attachmentComponent = item.GetComponent<ItemComponentMeshAttachmentsBase>();
                if (attachmentComponent != null && !attachmentComponent.MeshAttachmentGroups.IsNullOrEmpty())
                {
                    _tempAttachmentcache.AddRange(attachmentComponent.MeshAttachmentGroups);
                }
            }

            // Colors always come from the root item, so nested items are tinted with the root's
            // colors. Actual custom colors take precedence over the config defaults. Each group
            // gathered at this level gets its own color set.
            var customColors = rootItem.GetComponent<ItemComponentCustomColors>();
            if (customColors != null)
            {
                for (int i = 0; i < _tempAttachmentcache.Count; i++)
                {
                    CustomColors.Add(new AttachmentColorSet(_tempAttachmentcache[i], customColors.Color1, customColors.Color2, customColors.Color3));
                }
            }
            else
            {
                var customDefault = rootItem.GetComponent<ItemComponentCustomColorsConfig>();
                if (customDefault != null)
                {
                    for (int i = 0; i < _tempAttachmentcache.Count; i++)
                    {
                        CustomColors.Add(new AttachmentColorSet(_tempAttachmentcache[i], customDefault.Color1Default, customDefault.Color2Default, customDefault.Color3Default));
                    }
                }
            }
            
            // The mask also comes from the root; on nested calls it is simply assigned the same
            // value again.
            var maskStorage = rootItem.GetComponent<ItemComponentMaskStorage>();
            if (maskStorage != null)
            {
                Mask = maskStorage.Mask;
            }

            // Record this mesh configuration
            ConfigGroups.AddRange(_tempAttachmentcache);

            // Nested items are processed only after this level's groups were copied into
            // ConfigGroups, because the recursive call clears the shared scratch lists. Null slots
            // in NestedItems are skipped.
            var itemStorage = item.GetComponent<ItemComponentItemStorage>();
            if (itemStorage != null)
            {
                for (int i = 0; i < itemStorage.NestedItems.Length; i++)
                {
                    var nested = itemStorage.NestedItems[i];
                    if (nested == null)
                    {
                        continue;
                    }

                    ProcessItem(nested, context, rootItem);
                }
            }

           
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BakeBuffer)obj);
        }

        /// <summary>
        /// Pairs one config group with three colors. The hash is computed once in the constructor
        /// from the group and the colors.
        /// </summary>
        public struct AttachmentColorSet
        {
            public readonly Color32 Color1;
            public readonly Color32 Color2;
            public readonly Color32 Color3;

            public readonly MeshAttachmentConfigGroup ConfigGroup;

            private readonly int _hashCache;

            public AttachmentColorSet(MeshAttachmentConfigGroup group, Color32 color1, Color32 color2, Color32 color3)
            {
                ConfigGroup = group;
                Color1 = color1;
                Color2 = color2;
                Color3 = color3;
                _hashCache = ConfigGroup == null ? 0 : ConfigGroup.GetHashCode();
                _hashCache = (_hashCache * 397) ^ Color1.GetHashCode();
                _hashCache = (_hashCache * 397) ^ Color2.GetHashCode();
                _hashCache = (_hashCache * 397) ^ Color3.GetHashCode();
            }

            public bool Equals(AttachmentColorSet other)
            {
                var result = Equals(ConfigGroup, other.ConfigGroup)
                       && Color1.Equals(other.Color1)
                       && Color2.Equals(other.Color2)
                       && Color3.Equals(other.Color3);
                
                return result;
            }

            public override int GetHashCode()
            {
                return _hashCache;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                return obj is AttachmentColorSet && Equals((AttachmentColorSet)obj);
            }
        }
    }

    /// <summary>
    /// Drops all queued and in-flight work and starts a fresh coroutine, so the old enumerator,
    /// which may have been in the middle of a bake, is abandoned. It destroys the per-character
    /// pose objects and empties every map.
    /// </summary>
    public void ResetGame()
    {
        _currentJob = null;
        _bakeQueue.Clear();
        _processRoutine = ProcessQueue();
        _characterManagerLookup.Clear();
        for (int i = 0; i < _meshAttachmentManagers.Count; i++)
        {
            Destroy(_meshAttachmentManagers[i].gameObject);
        }
        _meshAttachmentManagers.Clear();
        _objectBufferKeyMapping.Clear();
        _bufferObjectMapping.Clear();
        _displayDataCache.Clear();
        _bufferKeyCache.Clear();
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        // Baking runs only while the client is ready or playing, or while hosting.
        _enabled = newState == EGameState.ClientReady || newState == EGameState.ClientPlaying || newState == EGameState.Hosting;
    }

    public override void Awake()
    {
        base.Awake();
        // The cache needs CacheSize, so it is built here rather than at field initialization,
        // where the inspector value would not yet be applied.
        _displayDataCache = new LimitedDictionary<BakeBuffer, List<ItemDisplayData>>(CacheSize, OnCacheItemRemoved);
        Singleton<GameManager>.Instance.OnGameReset += ResetGame;
        Singleton<GlobalItemManager>.Instance.OnItemUpdated += OnItemUpdated;
        // _renderManager stays null when no ItemRenderManager exists, and ReleaseBakeBuffer checks
        // for that before notifying it.
        if (Singleton<ItemRenderManager>.HasInstance())
        {
            _renderManager = Singleton<ItemRenderManager>.Instance;
        }
        _processRoutine = ProcessQueue();
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
    }

    /// <summary>
    /// Advances the queue coroutine one step per frame.
    /// </summary>
    public void LateUpdate()
    {
        if (!_enabled)
        {
            return;
        }
        if (_processRoutine == null)
        {
            Debug.LogError("ItemDisplayDataManager._processRoutine became null! Restarting...");
            _processRoutine = ProcessQueue();
        }
        // ProcessQueue only ends through its timeout yield break, and when it does, a new
        // coroutine replaces it so the queue keeps draining.
        if (!_processRoutine.MoveNext())
        {
            Debug.LogError("ItemDisplayDataManager._processRoutine.MoveNext() returned false! Restarting...");
            _processRoutine = ProcessQueue();
        }
        if (IsDebug)
        {
            DebugHelper.Dump($"ItemDisplayDataManager: Q[{GetQueueSize()}] C[{GetCacheSize()}]", 6165424, DebugLoggingLevel.High);
        }
    }

    /// <summary>
    /// Endless loop that takes one job at a time. While the queue is empty it yields once per call.
    /// A baked job yields after each BakePose step, so one bake spans several frames.
    /// </summary>
    private IEnumerator ProcessQueue()
    {
        while (true)
        {
            if (_bakeQueue.Count == 0)
            {
                // Nothing left to do, return control 
                yield return null;
                continue;
            }
            
            var job = _bakeQueue.Dequeue();
            _currentJob = job;
            List<ItemDisplayData> cacheResult;
            // A job queued earlier may find that another job has since baked an equal buffer, so
            // the cache is checked again at dequeue time.
            if (_displayDataCache.TryGetValue(job.BakeBuffer, out cacheResult))
            {
                // Pull the data from the cache if it's there
                var key = _displayDataCache.GetKey(job.BakeBuffer);
                if (key == null || !job.BakeBuffer.Equals(key))
                {
                    Debug.LogError("This shouldn't happen!");
                }

                // The job's own buffer is only value-equal to the cached key, so it is released
                // and the job switches to the cached instance, leaving one instance per cached
                // entry.
                if (!ReferenceEquals(job.BakeBuffer, key))
                {
                    // Release the job's duplicate instance
                    ReleaseBakeBuffer(job.BakeBuffer);
                }

                job.BakeBuffer = key;
                job.OutputBuffer.AddRange(cacheResult);
                UpdateCacheFromJob(job);
            }
            else
            {
                // We don't have this pose in the cache, bake it
                var bakeEnum = BakePose(job);
                var jobCounter = 0;
                var bakeResult = true;
                do
                {
                    try
                    {
                        bakeResult = bakeEnum.MoveNext();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Exception in ItemDisplayDataManager.BakePose()");
                        Debug.LogException(ex);
                    }
                    // Give bake process until end of frame if needed
                    yield return null;

                    jobCounter++;
                    // After more than 60 advances the job is marked finished with no output and
                    // the coroutine ends. The next LateUpdate then starts a fresh one.
                    if (jobCounter > 60)
                    {
                        Debug.LogWarning("ItemDisplayDataManager bake job is taking a concerningly long time... ABORTING JOB");
                        bakeResult = false;
                        job.Finished = true;
                        _currentJob = null;
                        yield break;
                    }
                } while (bakeResult);
            }

            job.Finished = true;
            _currentJob = null;
        }

    }

    /// <summary>
    /// Records which buffer the job's key resolved to, in both the forward and the reverse index.
    /// The Contains checks keep repeat requests from adding duplicate entries.
    /// </summary>
    private void UpdateCacheFromJob(DisplayDataBakeJob job)
    {
        var key = new BakeBufferKey(job.Source, job.Context, job.Aspect);

        _bufferKeyCache[key] = job.BakeBuffer;

        List<BakeBufferKey> bufferKeys;
        if (!_objectBufferKeyMapping.TryGetValue(job.Source, out bufferKeys))
        {
            bufferKeys = new List<BakeBufferKey>();
            _objectBufferKeyMapping[job.Source] = bufferKeys;
        }
        if (!bufferKeys.Contains(key))
        {
            bufferKeys.Add(key);
        }

        List<IItemComponentObject> sources;
        if (!_bufferObjectMapping.TryGetValue(job.BakeBuffer, out sources))
        {
            sources = new List<IItemComponentObject>();
            _bufferObjectMapping[job.BakeBuffer] = sources;
        }
        if (!sources.Contains(job.Source))
        {
            sources.Add(job.Source);
        }
    }

    /// <summary>
    /// Only items with a unique appearance lose their key mappings. Their next request rebuilds a
    /// BakeBuffer from the current components instead of reusing the stale one.
    /// </summary>
    private void OnItemUpdated(ItemObject item)
    {
        if (IsDebug)
        {
            Debug.Log($"{item.GetNameKey()}:{item.ItemId} updated. unique:{item.HasUniqueAppearance()}");
        }
        if (item.HasUniqueAppearance())
        {
            ClearCacheForItem(item);
        }
    }

    public void Initialize()
    {
        var refList = Singleton<RuntimeAssetManager>.Instance.RefList;
        if (refList)
        {
            DefaultDisplayData = refList.UIBuilder.DefaultIconData;
        }
        if (DefaultDisplayData.IsNullOrEmpty())
        {
            Debug.LogError("DEFAULT DISPLAY DATA WAS NULL OR EMPTY!");
        }
        // A buffer holding only a collider builder, with no pose, mask, groups or colors, and hash
        // 0. It equals any empty buffer, and RequestItemDisplayData uses it to spot mappings that
        // carry nothing to bake.
        DefaultKey = new BakeBuffer()
        {
            ColliderBuilders = new List<ColliderBuilder>()
            {
                new AutoBoxColliderBuilder()
            }
        };
    }

    /// <summary>
    /// Called by the cache with an entry that is leaving it. It destroys the Unity mesh and lookup
    /// objects of each display data, then releases the key buffer, which also drops every source
    /// mapping that led to it.
    /// </summary>
    private void OnCacheItemRemoved(BakeBuffer key, List<ItemDisplayData> worldItemDisplayDatas)
    {
        for (int i = 0; i < worldItemDisplayDatas.Count; i++)
        {
            var data = worldItemDisplayDatas[i];
            if (data.RenderMesh)
            {
                Destroy(data.RenderMesh);
            }
            if (data.Lookup)
            {
                Destroy(data.Lookup);
            }
        }
        ReleaseBakeBuffer(key);
    }

    public BakeBuffer GetBufferKeyForObject(IItemComponentObject obj, EPoseContext context, Coord aspect)
    {
        var key = new BakeBufferKey(obj, context, aspect);
        return GetBufferKeyForObject(key);
    }

    /// <summary>
    /// Returns null when the key has no mapping, which RequestItemDisplayData takes to mean the
    /// buffer must be built.
    /// </summary>
    private BakeBuffer GetBufferKeyForObject(BakeBufferKey key)
    {
        BakeBuffer result = null;
        if (!_bufferKeyCache.TryGetValue(key, out result))
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Picks a default icon pose for the aspect. With null groups it takes the first pose outright.
    /// Otherwise it returns the first pose, in list order, whose character is compatible with any
    /// non-null group. An empty group list therefore returns null, as does a list where no pose
    /// matches.
    /// </summary>
    public static ItemPoseData GetFallbackIconPose(Coord aspect, List<MeshAttachmentConfigGroup> attachmentGroups)
    {
        var iconPoses = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultIconPoses;
        if (attachmentGroups == null)
        {
            return iconPoses[0].GetDataForAspect(aspect);
        }
        for (int i = 0; i < iconPoses.Count; i++)
        {
            var p = iconPoses[i];
            var character = p.Data.Character;
            for (int j = 0; j < attachmentGroups.Count; j++)
            {
                var g = attachmentGroups[j];
                if (g != null && g.IsCompatible(character))
                {
                    return p.GetDataForAspect(aspect);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Removes the manager from both the list and the character lookup before destroying it, so
    /// SetupMeshAttachmentManager will build a new one for that character.
    /// </summary>
    public void DestroyMeshAttachmentManager(MeshAttachmentManager manager)
    {
        if (manager == null)
        {
            return;
        }
        _meshAttachmentManagers.Remove(manager);
        _characterManagerLookup.Remove(manager.Character);
        Destroy(manager.gameObject);
    }

    /// <summary>
    /// Prepares the shared pose object for the job's character and loads it with the buffer's
    /// attachments. It returns null, and BakePose then aborts, when no pose exists, the pose has no
    /// character or skeleton, or the baker still holds attachments or jobs from an earlier use.
    /// </summary>
    public MeshAttachmentManager SetupMeshAttachmentManager(DisplayDataBakeJob job)
    {
        var pose = job.BakeBuffer.Pose;
        if (pose == null)
        {
            // The fallback pose is written back into the buffer, so later uses of the same buffer
            // skip this lookup.
            job.BakeBuffer.Pose = GetFallbackIconPose(job.Aspect, job.BakeBuffer.ConfigGroups);
            pose = job.BakeBuffer.Pose;
        }
        if (pose == null)
        {
            return null;
        }
        if (pose.Character == null) 
        {
            Debug.LogWarning($"Character was null on pose for {job.Source}");
            return null;
        }
        var skeleton = pose.Character.Skeleton;
        if (skeleton == null)
        {
            Debug.LogError($"Skeleton was null on pose for {job.Source}");
            return null;
        }
        MeshAttachmentManager manager;
        SkeletonStateManager skeletonStateManager;
        // One MeshAttachmentManager, with its SkeletonStateManager, exists per character and is
        // reused for every bake of that character.
        if (!_characterManagerLookup.TryGetValue(pose.Character, out manager))
        {
            var go = new GameObject("WorldItemPose");
            go.transform.SetParent(transform);
            go.transform.position = Vector3.zero;
            manager = go.AddComponent<MeshAttachmentManager>();
            manager.Baker.SetLOD(ELODState.High);
            manager.Character = pose.Character;
            manager.OnNetInstantiate();
            skeletonStateManager = manager.gameObject.AddComponent<SkeletonStateManager>();
            _characterManagerLookup[pose.Character] = manager;
            _meshAttachmentManagers.Add(manager);
        }
        else
        {
            skeletonStateManager = manager.GetComponent<SkeletonStateManager>();
        }
        skeletonStateManager.SetSkeletonState(pose.SkeletonState);
        manager.gameObject.SetActive(true);
        manager.ClearAttachments();
        // The checks come after ClearAttachments, so leftovers here mean the clear did not take,
        // and baking would mix in another item's meshes.
        if (manager.Baker.GetAllAttachments().Count > 0)
        {
            Debug.LogError($"MeshAttachmentBaker did not clear correctly for {pose.Character}");
            return null;
        }

        if (manager.Baker.BakeJobCount > 0)
        {
            var str = $"manager.Baker.BakeJobCount > 0 for Character {pose.Character}, Source {job.Source}";

            Debug.LogError(str);
            return null;
        }
        manager.Baker.SetLOD(ELODState.High);
        // Mannequin attachments go first and the item's groups next. Colors follow, since they
        // address groups that must already be added, and the mask is applied last, to all of them.
        for (int i = 0; i < pose.MannequinAttachments.Count; i++)
        {
            manager.AddMeshConfigGroup(pose.MannequinAttachments[i]);
        }
        for (int i = 0; i < job.BakeBuffer.ConfigGroups.Count; i++)
        {
            manager.AddMeshConfigGroup(job.BakeBuffer.ConfigGroups[i]);
        }
        for (int i = 0; i < job.BakeBuffer.CustomColors.Count; i++)
        {
            var color = job.BakeBuffer.CustomColors[i];
            manager.SetMeshAttachmentConfigGroupColors(color.ConfigGroup, color.Color1, color.Color2, color.Color3);
        }
        manager.SetMaskForAllAttachments(job.BakeBuffer.Mask);
        return manager;
    }

    private static List<ItemComponentItemPose> _displayDataMeshItemComponentCache = new List<ItemComponentItemPose>();

    /// <summary>
    /// Blueprints are resolved to their first nested item before the lookup. The first pose
    /// component that is unfiltered or matches the context supplies the pose, and null means none
    /// matched.
    /// </summary>
    public static ItemPoseData GetItemPose(IItemComponentObject source, EPoseContext context, Coord aspect)
    {
        if (source.IsBlueprint())
        {
            var storage = source.GetComponent<ItemComponentItemStorage>(false);
            source = storage.NestedItems[0];
        }
        _displayDataMeshItemComponentCache.Clear();
        var poseComponents = source.GetComponents(_displayDataMeshItemComponentCache);
        for (int i = 0; i < poseComponents.Count; i++)
        {
            if (!poseComponents[i].FilterByContext || (poseComponents[i].FilterByContext && poseComponents[i].Context == context))
            {
                return poseComponents[i].GetPose(aspect, source);
            }
        }
        return null;
    }

    /// <summary>
    /// A job counts as alive while ProcessQueue holds it or while its key is still queued. The
    /// queue test is by key, so another job object with the same key also makes this true.
    /// </summary>
    public bool JobIsAlive(DisplayDataBakeJob job)
    {
        return (job == _currentJob) || _bakeQueue.Contains(new BakeBufferKey(job.Source, job.Context, job.Aspect));
    }

    /// <summary>
    /// Resolves the job's buffer, then either completes the job from the cache at once or enqueues
    /// it. Callers should keep the returned object, which comes from the queue's Enqueue on the
    /// queued path.
    /// </summary>
    public DisplayDataBakeJob RequestItemDisplayData(DisplayDataBakeJob job)
    {
        if (job.Finished)
        {
            Debug.LogError("ItemDisplayDataManager: Passing finished job to queue!");
        }
        // See if we have this in the cache first
        var bufferKey = GetBufferKeyForObject(job.Source, job.Context, job.Aspect);
        // A mapping that equals DefaultKey carries nothing to bake, so it is released and
        // replaced, the same as when there is no mapping.
        if (bufferKey == null || bufferKey.Equals(DefaultKey))
        {
            if (bufferKey != null)
            {
                ReleaseBakeBuffer(bufferKey);
            }
            
            bufferKey = Singleton<ClassInstancePool>.Instance.GetNewInstance<BakeBuffer>();
            // A fresh pooled instance starts at 0 uses, so anything other than 1 here means it was
            // released and is still in use elsewhere.
            bufferKey.CurrentUseCount++; 

            if (bufferKey.CurrentUseCount != 1)
            {
                Debug.LogError("Buffer.CurrentUseCount != 1!");
            }
            if (_displayDataCache.ContainsRef(bufferKey))
            {
                Debug.LogError("New class instance was already in _displayDataCache, it's been released improperly somewhere!");
            }
            // Pose must be set before ProcessItem, which hashes it. The source is passed as its
            // own root, so its colors and mask apply to all nested items.
            bufferKey.Pose = GetItemPose(job.Source, job.Context, job.Aspect);
            bufferKey.ColliderBuilders.Clear();

            bufferKey.ProcessItem(job.Source, job.Context, job.Source);
        }

        var key = new BakeBufferKey(job.Source, job.Context, job.Aspect);
        List<ItemDisplayData> cacheResult = null;
        // The lookup is by value, so a freshly built buffer can hit data baked earlier for a
        // different source with the same look.
        if (_displayDataCache.TryGetValue(bufferKey, out cacheResult))
        {
            var keyInCache = _displayDataCache.GetKey(bufferKey);
            if (keyInCache == null || !bufferKey.Equals(keyInCache))
            {
                Debug.LogError("This shouldn't happen!");
            }

            // When the freshly built buffer only equals the cached key, it is released, so the
            // cache keeps a single instance.
            if (!ReferenceEquals(bufferKey, keyInCache))
            {
                // Release the duplicate instance
                ReleaseBakeBuffer(bufferKey);
                bufferKey = null;
            }
            job.BakeBuffer = keyInCache;
            job.OutputBuffer.AddRange(cacheResult);
            UpdateCacheFromJob(job);
            job.Finished = true;
            return job;
        }
        job.BakeBuffer = bufferKey;
        var enqueuedJob = _bakeQueue.Enqueue(job, key);
        // The coroutine is advanced right away. If it was idle it dequeues this job on the spot
        // and runs the first bake step now, rather than waiting for the next LateUpdate.
        _processRoutine.MoveNext();
        return enqueuedJob;
    }
    
    /// <summary>
    /// Bakes one job across frames. It validates the job, loads the character's pose object, waits
    /// for the baker's jobs to drain, bakes the meshes and caches them under the job's buffer. Any
    /// failure goes through AbortJob, which leaves the job with no buffer and no output.
    /// </summary>
    public IEnumerator BakePose(DisplayDataBakeJob job)
    {
        if (job == null)
        {
            Debug.LogError("Attempted to do null job!");
            yield break;
        }
        if (job.BakeBuffer == null)
        {
            Debug.LogError("Something went wrong baking an ItemDisplayData job (BakeBuffer was null!)");
            AbortJob(job);
            yield break;
        }
        if (job.OutputBuffer == null)
        {
            Debug.LogError("Something went wrong baking an ItemDisplayData job (OutputBuffer was null!)");
            AbortJob(job);
            yield break;
        }
        if (job.BakeBuffer.ColliderBuilders == null)
        {
            Debug.LogError("Something went wrong baking an ItemDisplayData job (BakeBuffer.ColliderBuilders was null!)");
            AbortJob(job);
            yield break;
        }
        var manager = SetupMeshAttachmentManager(job);
        if (manager == null)
        {
            AbortJob(job);
            yield break;
        }
        // Invalidate is called first, so the baker queues work for the attachments just added; the
        // loop below then waits for that work.
        manager.Baker.Invalidate();
        var bakerFrameCounter = 0;
        // The wait is capped at 60 frames; a baker that never drains aborts the job instead of
        // stalling the queue.
        while (manager.Baker.BakeJobCount != 0)
        {
            bakerFrameCounter++;
            if (bakerFrameCounter > 60)
            {
                Debug.LogWarning("MeshAttachmentBaker taking an abnormally long time... ABORTING BAKEPOSE");
                AbortJob(job);
                yield break;
            }
            yield return null;
        }
        var data = manager.Baker.BakeMeshes();
        // Buffers without builders get the shared auto box builder, so every baked data ends up
        // with at least one collider builder.
        if (job.BakeBuffer.ColliderBuilders.IsNullOrEmpty())
        {
            job.BakeBuffer.ColliderBuilders.Clear();
            job.BakeBuffer.ColliderBuilders.Add(_defaultColliderBuilder);
        }
        for (int i = 0; i < data.Count; i++)
        {
            data[i].ColliderBuilders.AddRange(job.BakeBuffer.ColliderBuilders);
        }
        // The pose object stays inactive between bakes; SetupMeshAttachmentManager reactivates it.
        manager.gameObject.SetActive(false);
        if (!data.IsNullOrEmpty())
        {
            // Empty results are never cached; they take the abort path instead, so a later request
            // tries again.
            if (!_displayDataCache.AddOrSet(job.BakeBuffer, data))
            {
                Debug.LogError("Failed to set ItemDisplayDataManager._displayDataCache!");
            }
            job.OutputBuffer.Clear();
            job.OutputBuffer.AddRange(data);
            UpdateCacheFromJob(job);
        }
        else
        {
            AbortJob(job);
        }
    }

    /// <summary>
    /// Drops the source's key mappings so its next request builds a fresh buffer. The buffer is
    /// released here directly only when it is singly used and was not a cache entry, which Remove
    /// reports by returning false.
    /// </summary>
    private void AbortJob([NotNull]DisplayDataBakeJob job)
    {
        ClearCacheForItem(job.Source);
        if (job.BakeBuffer != null 
            && job.BakeBuffer.CurrentUseCount == 1
            && !_displayDataCache.Remove(job.BakeBuffer))
        {
            ReleaseBakeBuffer(job.BakeBuffer);
        }
        job.OutputBuffer.Clear();
        job.BakeBuffer = null;
    }

    /// <summary>
    /// Notifies the render manager, clears the key mappings of every source that used the buffer,
    /// then resets the buffer and returns it to the pool. After this call the instance may be
    /// handed out again, so callers must drop their references to it.
    /// </summary>
    private void ReleaseBakeBuffer(BakeBuffer buffer)
    {
        if (_renderManager)
        {
            _renderManager.NotifyBufferRelease(buffer);
        }
        List<IItemComponentObject> sources;
        if (_bufferObjectMapping.TryGetValue(buffer, out sources))
        {
            for (int i = 0; i < sources.Count; i++)
            {
                ClearCacheForItem(sources[i]);
            }
            _bufferObjectMapping.Remove(buffer);
        }
        // A buffer is expected to have exactly one user when released, so the count should reach 0
        // here.
        buffer.CurrentUseCount--;
        if (buffer.CurrentUseCount != 0)
        {
            Debug.LogError("Buffer.CurrentUseCount != 0!");
        }
        buffer.Clear();
        Singleton<ClassInstancePool>.Instance.ReleaseInstance(buffer);
    }

    /// <summary>
    /// Forwards to the cache, so callers can keep a buffer's entry alive while they still use it.
    /// </summary>
    public bool KeepAlive(BakeBuffer key)
    {
        return _displayDataCache.KeepAlive(key);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (Singleton<GameManager>.HasInstance())
        {
            Singleton<GameManager>.Instance.OnGameReset -= ResetGame; 
        }
    }

    /// <summary>
    /// Removes every key of the source from _bufferKeyCache. The baked data stays in
    /// _displayDataCache, and the source's now-empty list stays in the forward index for reuse.
    /// Sources with no mappings are ignored.
    /// </summary>
    public void ClearCacheForItem(IItemComponentObject source)
    {
        List<BakeBufferKey> bufferKeys;
        if (!_objectBufferKeyMapping.TryGetValue(source, out bufferKeys))
        {
            return;
        }
        for (int i = 0; i < bufferKeys.Count; i++)
        {
            var key = bufferKeys[i];
            if (!_bufferKeyCache.Remove(key))
            {
                Debug.LogWarning($"Failed to remove key {key} from ItemDisplayDataManager._bufferKeyCache!");
            }
        }

        bufferKeys.Clear();
    }

    public int GetQueueSize()
    {
        if (_bakeQueue == null)
        {
            return 0;
        }
        return _bakeQueue.Count;
    }

    public int GetCacheSize()
    {
        if (_displayDataCache == null)
        {
            return 0;
        }
        return _displayDataCache.Count;
    }

    /// <summary>
    /// Removes by key only. A job that ProcessQueue has already dequeued is no longer in the queue
    /// and keeps running.
    /// </summary>
    public bool CancelItemDisplayDataRequest(DisplayDataBakeJob job)
    {
        var key = new BakeBufferKey(job.Source, job.Context, job.Aspect);
        return _bakeQueue.Remove(key);
    }

    /// <summary>
    /// Logs the queue, the key map, the reverse buffer-to-source map and the display data cache,
    /// one log entry each. Enumerators are disposed by hand, since the loops do not use foreach.
    /// </summary>
    public void DumpDataCache()
    {
        var bufferEnum = _bakeQueue.GetEnumerator();
        var queueString = $"_bakeQueue count:{_bakeQueue.Count}";
        while (bufferEnum.MoveNext())
        {
            queueString += $"\n{bufferEnum.Current}";
        }
        bufferEnum.Dispose();
        Debug.Log(queueString);

        var mappingEnum = _bufferKeyCache.GetEnumerator();
        var mappingString = $"_bufferKeyCache count:{_bufferKeyCache.Count}";
        while (mappingEnum.MoveNext())
        {
            mappingString += $"\n{mappingEnum.Current.Key} - {mappingEnum.Current.Value}";
        }
        mappingEnum.Dispose();
        Debug.Log(mappingString);

        var reverseMappingEnum = _bufferObjectMapping.GetEnumerator();
        var reverseMappingString = $"_bufferObjectMapping count:{_bufferObjectMapping.Count}";
        while (reverseMappingEnum.MoveNext())
        {
            reverseMappingString += $"\nNEW BUFFER";
            if (reverseMappingEnum.Current.Value == null || reverseMappingEnum.Current.Value.Count == 0)
            {
                reverseMappingString += "\n\tEMPTY OR NULL SOURCE LIST";
                continue;
            }
            foreach (var source in reverseMappingEnum.Current.Value)
            {
                reverseMappingString += $"\n\t{(source == null ? "NULL" : source.GetNameKey())}";
            }
        }
        reverseMappingEnum.Dispose();
        Debug.Log(reverseMappingString);

        var dataCacheEnum = _displayDataCache.GetEnumerator();
        var dataCacheString = $"_displayDataCache count:{_displayDataCache.Count}";
        while (dataCacheEnum.MoveNext())
        {
            dataCacheString += $"\nBuffer holds {dataCacheEnum.Current.Value.Count} instances of display data";
        }
        dataCacheEnum.Dispose();
        Debug.Log(dataCacheString);
    }
}
