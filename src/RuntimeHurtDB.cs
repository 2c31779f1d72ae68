using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;


[SDKScript(Full = true)]
public class RuntimeHurtDB : Singleton<RuntimeHurtDB>
{

    #region Vars

    // This is the master object database that loads all the data from the HurtDB at runtime.
    // It is used to resolve references between assets.
    private readonly Dictionary<string, HurtAssetDatabaseRecord> _objectDatabase = new Dictionary<string, HurtAssetDatabaseRecord>();

    // Used to lookup HurtDBRecords from UnityEngine.Objects directly - on of the expensive lookups in the database
    private readonly Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord> _objectLookup = new Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord>();

    // A proxy database is an entry that can be resolved to another object in the database. When you set any UnityEngine.Object field to an asset that
    // hasn't been loaded in the DB, the import procedure will actually copy in an asset from another mod that is already in the database and mark it
    // as a Proxy record.
    //
    // The _proxyLookup contains a list of every object that is loaded as a proxy - this is used when fixing up references to determine what references to fix up
    private readonly Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord> _proxyLookup = new Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord>();
    private readonly Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord> _overrideLookup = new Dictionary<UnityEngine.Object, HurtAssetDatabaseRecord>();

    // A 16 bit index. this is used to serialise any object that derives from IRuntimeDBIndexed using an integer instead of a full 128 bit GUID.
    private readonly Dictionary<Type, SymmetricDictionary<UnityEngine.Object, UInt16>> _indexLookup = new Dictionary<Type, SymmetricDictionary<UnityEngine.Object, UInt16>>();

    // Temporary list used when sorting objects - prevents allocation for performance
    private readonly List<HurtAssetDatabaseRecord> _sortBuffer = new List<HurtAssetDatabaseRecord>();

    // Used to prevent Reflection at runtime when resolving references - the fields are cached by the first usage and reused thereafter
    private readonly Dictionary<Type, List<FieldInfo>> _fieldInfoCache = new Dictionary<Type, List<FieldInfo>>();

    // Stores fields that are to be ignored by the proxy resolution - ie public "RuntimeHurtDB" in this object
    private readonly Dictionary<FieldInfo, bool> _blockedFieldsCache = new Dictionary<FieldInfo, bool>();

    // Uber materials need to fix up all their texture references and add templates from any proxy mods
    private readonly List<KeyValuePair<string, HurtAssetDatabaseRecord>> _assetReplacementList = new List<KeyValuePair<string, HurtAssetDatabaseRecord>>();


    // Used by proxy resolution to track down missing references once the basic pass is done.
    // This is used for uber materials
    // The proxy resolution (for performance reasons) use a hashset to track the objects it has already resolved.
    // This fails in the corner case of when a texture is only referenced by an Uber material node - the node will be tracked
    // by the hashset and so will never have its references fixed up.
    //
    // to get around this we use a second pass to fixup those corner cases - This is the container we store those objects in.
    private readonly HashSet<IPostProxyResolutionCallback> _postResolutionCallbacks = new HashSet<IPostProxyResolutionCallback>();

    private string _lastObjectName;
    private int _resolveCount;
    #endregion

    #region Load/Reset

   
    // This handles resetting the database when cleaning up whatever is running in the world we are resetting the DB of
    public void Reset()
    {
        // Indexes are cleared too because they are built from the record set; leaving them would
        // keep indices for assets that are no longer registered.
        this._objectDatabase.Clear();
        this._objectLookup.Clear();
        this._proxyLookup.Clear();
        this._overrideLookup.Clear();
        this._sortBuffer.Clear();
        this._assetReplacementList.Clear();
        ResetIndexLists();
    }
    #endregion


    // We use the UInt16 index to send time based / script events. This controls the resetting of those
    // indexed events - can be called without resetting the full database.
    public void ResetIndexLists()
    {
        // Per-type indices are rebuilt lazily on the next lookup, so a following call renumbers
        // every type from the records present at that moment.
        this._indexLookup.Clear();
    }

    #region Asset Management
    // The DB is basically a primary key lookup store. Once we create the database this function
    // is called to enter each asset into the DB.
    public void RegisterAsset(HurtAssetDatabaseRecord record)
    {
        if (!record.IsProxy)
        {
            // A duplicate guid is only warned about; the later record replaces the earlier one,
            // but the earlier record's object stays a key in _objectLookup.
            if (_objectDatabase.ContainsKey(record.Guid))
            {
                Debug.LogWarning("Conflicting database record being loaded for guid: " + record.Guid + " old " + _objectDatabase[record.Guid].Name + " new " + record.Name);
            }
            _objectDatabase[record.Guid] = record;
            // Objects of proxy records never enter _objectLookup, so GetGuid and GetAssetDetails
            // return null for a proxy copy.
            _objectLookup[record.Object] = record;

            GameObject go = record.Object as GameObject;
            if (go != null)
            {
                var gos = go.GetComponent<GameObjectSerializer>();
                if (gos)
                {
                    // The serializer on a registered prefab is stamped with its record's guid, so
                    // its root always carries the database id it was registered under.
                    gos.RootGuid = record.Guid;
                }
            }
        }
        else
        {
            if (record.Name.ToLower().Contains("talon"))
            {
                Debug.Log("Proxy in HurtDB: " + record.Name + " " + record.Object.GetType());
            }
            // Proxies are keyed by their loaded copy; the record's Guid is the id of the real
            // asset that ResolveProxy looks up in _objectDatabase.
            _proxyLookup[record.Object] = record;
        }

        // Proxy and non-proxy records alike can request a replacement; these are only queued here
        // and take effect in ApplyAssetOverrides.
        if (!String.IsNullOrEmpty(record.ReplacementTarget))
        {
            _assetReplacementList.Add(new KeyValuePair<string, HurtAssetDatabaseRecord>(record.ReplacementTarget, record));
        }


    }

    #region Retrieve
    // Retrieve an asset from the database
    public T GetObjectByGuid<T>(string guid) where T : UnityEngine.Object
    {
        HurtAssetDatabaseRecord record;
        if (!_objectDatabase.TryGetValue(guid, out record))
        {
            Debug.LogWarning("Load miss on asset database record. Guid " + guid);
            return null;
        }
        // A type mismatch is logged but not fatal: the "as T" cast below then returns null.
        if (record.Object != null && !(record.Object is T))
        {
            Debug.LogError(string.Format("Error casting object from guid! Expected {0}, got {1}!", typeof(T), record.Object.GetType()));
        }
        return record.Object as T;
    }

    // Crawl backwards from an object to try to find it's GUID.
    public string GetGuid(UnityEngine.Object obj)
    {
        if (obj == null)
        {
            return null;
        }
        HurtAssetDatabaseRecord rec;
        if (!_objectLookup.TryGetValue(obj, out rec))
        {
            return null;
        }
        return rec.Guid;
    }

    // Return the HurtRecord entry for the db entry with the given guid - useful for resolving all metadata in HurtDB records.
    public HurtAssetDatabaseRecord GetObjectByGuid(string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            Debug.LogWarning("RuntimeHurtDB: Attempting to get an object with a null guid.");
            // An empty guid still goes on to the lookup and logs a miss; only a null guid returns
            // early, because Dictionary.TryGetValue throws on a null key.
            if (guid == null)
            {
                return null;
            }
        }
        HurtAssetDatabaseRecord record;
        if (!_objectDatabase.TryGetValue(guid, out record))
        {
            Debug.LogWarning("Load miss on asset database record. Guid " + guid);
        }
        // On a miss TryGetValue leaves record null, so callers get null after the warning.
        return record;
    }
    #endregion

    #region Proxy Resolution
    // Checks if this asset is a proxy.
    public bool IsProxy(UnityEngine.Object original)
    {
        return _proxyLookup.ContainsKey(original);
    }

    // If this object is a proxy return the linked record - otherwise return the original.
    public UnityEngine.Object ResolveProxy(UnityEngine.Object original)
    {
        if (original == null)
        {
            return null;
        }

        HurtAssetDatabaseRecord proxyRecord;

        var type = original.GetType();
        HurtAssetDatabaseRecord overrideRecord;
        // Overrides take precedence over proxies, so an object that is both resolves to its
        // override target.
        if (_overrideLookup.TryGetValue(original, out overrideRecord))
        {
            proxyRecord = overrideRecord;
        }
        else
        {
            HurtAssetDatabaseRecord record;
            if (_proxyLookup.TryGetValue(original, out record))
            {
                // The type of the target record has to match the type the reference we are resolving is.
                if (!_objectDatabase.TryGetValue(record.Guid, out proxyRecord))
                {
                    // If we are a proxy and don't have a back reference to the target object set for that proxy then we should
                    // log it. If it's a proxy then that probably is a mod bug and the mod author should be asked to fix it.
                    Debug.LogErrorFormat("Proxy reference not resolved \"{0}\" ({1}:{4}) from workshop item \"{2}\" ({3}) lastObject: {5}", record.Name, record.Type.FullName, record.ProxyWorkshopName, record.ProxyWorkshopId, record.Guid, _lastObjectName);
                    return null;
                }
            }
            else
            {
                // Objects that are neither overridden nor proxies come back unchanged, which lets
                // callers detect a change by reference comparison.
                return original;
            }
        }

        // The exact runtime type must match, not a subclass; on mismatch null is returned, which
        // clears the reference that held the proxy.
        if (proxyRecord.Type != type)
        {
            Debug.LogErrorFormat("Proxy reference resolved to invalid type. Proxy: {0} ({1}) Target: {2} ({3})", original.name, type.AssemblyQualifiedName, proxyRecord.Name, proxyRecord.Type.FullName);
            return null;
        }
        return proxyRecord.Object;
    }
    #endregion

    #region Indexing
    // Given an object in the database that derives from IRuntimeDBIndexed, this returns the index into the
    // db for the object so it can be used in serialisation. This could definitely be better at handling
    // mods
    public UInt16 GetTypeInstanceIndex<T>(T obj) where T : UnityEngine.Object
    {
        // The first call for a type builds its whole index, so calling this before every record is
        // registered fixes indices for an incomplete set.
        var collection = InitializeIndexLookupForType<T>();
        UInt16 id;
        if (!collection.TryGetValue(obj, out id))
        {
            Debug.LogError(string.Format("Failed to get index of obj {0} with type {1}", obj.name, typeof(T)), obj);
            // On a miss id keeps its default of 0, which is also the index of the first real
            // object, so a miss reads as a valid index.
            return id;
        }
        return id;
    }

    // Generates an index by sorting all assets of the type by guid. The goal is to be able to generate indices that
    // work in a consistent way across different mod sets.
    //
    // NOTE: no support for reinitialisation at this point
    public SymmetricDictionary<UnityEngine.Object, UInt16> InitializeIndexLookupForType<T>() where T : UnityEngine.Object
    {
        SymmetricDictionary<UnityEngine.Object, UInt16> indexLookup;
        if (!_indexLookup.TryGetValue(typeof(T), out indexLookup))
        {
            indexLookup = new SymmetricDictionary<UnityEngine.Object, ushort>();
            _indexLookup[typeof(T)] = indexLookup;
            InitialiseIndexedTypeList<T>(indexLookup);
        }
        return indexLookup;
    }

    public T GetTypeInstanceFromIndex<T>(UInt16 index) where T : UnityEngine.Object
    {
        var collection = InitializeIndexLookupForType<T>();
        UnityEngine.Object obj;
        // On a miss obj is null and the cast below returns null rather than throwing.
        if (!collection.TryGetValue(index, out obj))
        {
            Debug.LogError(string.Format("Failed to get index of type {0} with index {1}", typeof(T), index));
        }
        return (T)obj;
    }

    
    private void InitialiseIndexedTypeList<T>(SymmetricDictionary<UnityEngine.Object, ushort> indexLookup) where T : UnityEngine.Object
    {
        // Indices are positions in guid order, so two clients with the same set of assets get the
        // same index for each asset. Example: guids "a1","b7","c3" get 0, 1, 2.
        indexLookup.Clear();
        var allObjects = GetOrderedAssetsAssignableToType<T>();
        bool isRuntimeDbEntry = typeof(IRuntimeDBIndexed).IsAssignableFrom(typeof(T));
        if (allObjects.Count == 0)
        {
            Debug.LogError(string.Format("Found 0 objects of type {0} when building an indexed list - this is probably not good!", typeof(T)));
        }
        for (int i = 0; i < allObjects.Count; i++)
        {
            if (isRuntimeDbEntry)
            {
                ((IRuntimeDBIndexed)allObjects[i]).SetId(i);
            }
            // The cast truncates past 65535, so a type with more than 65536 assets would wrap and
            // collide on Add.
            indexLookup.Add(allObjects[i], (UInt16)i);
        }

    }

    #endregion

    #region Asset Collections
    // Returns a list of all assets assignable to the given type from the db
    public List<T> GetAll<T>() where T : UnityEngine.Object
    {
        List<T> ret = new List<T>();
        var objEnum = _objectDatabase.GetEnumerator();
        var type = typeof(T);
        while (objEnum.MoveNext())
        {
            var record = objEnum.Current.Value;
            if (type.IsAssignableFrom(record.Type))
            {
                ret.Add((T)record.Object);
            }
        }
        return ret;
    }

    // Return all the assets in the database for a particular type - ordering them by guid
    public List<T> GetOrderedAssetsAssignableToType<T>(List<T> buffer = null) where T : UnityEngine.Object
    {
        if (buffer == null)
        {
            buffer = new List<T>();
        }
        else
        {
            buffer.Clear();
        }

        _sortBuffer.Clear();
        var objEnum = _objectDatabase.GetEnumerator();
        var type = typeof(T);
        while (objEnum.MoveNext())
        {
            var record = objEnum.Current.Value;
            if (type.IsAssignableFrom(record.Type))
            {
                _sortBuffer.Add(record);
            }
        }

        // Sorting by guid rather than dictionary order keeps the result independent of the order
        // in which records were registered.
        var result = _sortBuffer.OrderBy(x => x.Guid);
        foreach (var entry in result)
        {
            buffer.Add((T)entry.Object);
        }
        return buffer;
    }

    // Returns a list of all gameobjects that contain a component that is assignable to the given type
    public List<T> GetOrderedGameObjectsWithComponent<T>(List<T> buffer = null)
    {
        if (buffer == null)
        {
            buffer = new List<T>();
        }
        else
        {
            buffer.Clear();
        }

        // Like GetOrderedAssetsAssignableToType, _sortBuffer is cleared first so no earlier
        // records are carried over.
        _sortBuffer.Clear();
        var objEnum = _objectDatabase.GetEnumerator();
        var type = typeof(GameObject);
        while (objEnum.MoveNext())
        {
            HurtAssetDatabaseRecord record = objEnum.Current.Value;
            // Exact type match on GameObject; records of other types are skipped even if they
            // could host components.
            if (ReferenceEquals(type, record.Type))
            {
                GameObject go = (GameObject)record.Object;
                var result = go.GetComponent<T>();
                if (result != null)
                {
                    // SortStorage carries the found component through the sort and is cleared
                    // right after so the record holds no stale reference.
                    record.SortStorage = result;
                    _sortBuffer.Add(record);
                }
            }
        }

        var ordered = _sortBuffer.OrderBy(x => x.Guid);
        foreach (var entry in ordered)
        {
            buffer.Add((T)entry.SortStorage);
            entry.SortStorage = null;
        }
        _sortBuffer.Clear();
        return buffer;
    }

    #endregion


    // Returns the database record for a given unityengine.object reference - useful for debugging referencing problems
    // as it let's us track down the object ID of problem assets.
    public HurtAssetDatabaseRecord GetAssetDetails(UnityEngine.Object obj)
    {
        HurtAssetDatabaseRecord record;
        if (!_objectLookup.TryGetValue(obj, out record))
        {
            return null;
        }
        return record;
    }

    // Passes a full list of objects to the proxy resolution funciton
    public void ResolveProxyReferencesForList<T>(IEnumerable<T> objList)
    {
        var enumerator = objList.GetEnumerator();
        while (enumerator.MoveNext())
        {
            ResolveProxyReferencesForObject(enumerator.Current);
        }
    }

    // Returns a list of all the proxy-resolution relevant fields in an object
    public List<FieldInfo> GetProxyFieldsForType(Type t)
    {
        List<FieldInfo> fieldInfo;
        if (!_fieldInfoCache.TryGetValue(t, out fieldInfo))
        {
            fieldInfo = new List<FieldInfo>();
            // Only public instance fields are scanned; private serialized fields are never
            // repaired.
            var fieldEnumerator = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fieldEnumerator.Length; i++)
            {
                var fieldInf = fieldEnumerator[i];
                if (typeof(UnityEngine.Object).IsAssignableFrom(fieldInf.FieldType))
                {
                    fieldInfo.Add(fieldInf);
                }
                else if (typeof(IList).IsAssignableFrom(fieldInf.FieldType))
                {
                    fieldInfo.Add(fieldInf);
                }
                else if (fieldInf.FieldType.IsArray && fieldInf.FieldType.GetArrayRank() == 1)
                {
                    fieldInfo.Add(fieldInf);
                }
                else if (ShouldFollowProxyResolution(fieldInf))
                {
                    fieldInfo.Add(fieldInf);
                }
            }
            // The cache lives only for one exhaustive pass and is cleared at its end.
            _fieldInfoCache[t] = fieldInfo;
        }

        return fieldInfo;
    }

    // This resolves proxy references by using the object's meta to determine what all the fields are
    public void ResolveProxyReferencesForObject(object obj)
    {
        if (obj == null)
        {
            return;
        }
        var stype = obj.GetType();

        List<FieldInfo> fieldInfo = GetProxyFieldsForType(stype);

        // Loop over all fields and fixup the references
        var sob = obj;
        for (int i = 0; i < fieldInfo.Count; i++)
        {
            var fieldInfoData = fieldInfo[i];
            if (FieldBlocked(fieldInfoData))
            {
                continue;
            }

            _lastObjectName = stype.FullName + "." + fieldInfoData.Name;

            if (typeof(UnityEngine.Object).IsAssignableFrom(fieldInfoData.FieldType))
            {
                var refObj = (UnityEngine.Object)fieldInfoData.GetValue(sob);
                if (refObj != null)
                {
                    UnityEngine.Object result = ResolveProxy(refObj);
                    if (result != refObj)
                    {
                        fieldInfoData.SetValue(sob, result);
                    }
                }
            }
            else if (typeof(IList).IsAssignableFrom(fieldInfoData.FieldType))
            {
                var list = (IList)fieldInfoData.GetValue(sob);
                // A null list field would throw here, and every element is cast to
                // UnityEngine.Object, so this path only suits lists of Unity objects.
                for (int j = 0; j < list.Count; j++)
                {
                    list[j] = ResolveProxy((UnityEngine.Object)list[j]);
                }
            }
        }

        var cb = sob as IProxyResolutionCallback;
        if (cb != null)
        {
            cb.ResolveProxyReferences();
        }

    }

    // Runs the proxy reference fixup for all objects in the DB
    public void ResolveProxyReferences()
    {
        ResolveProxyReferencesExhaustive();
    }

    // Returns a list of assets in the database that have the search string in their name - optionally filtering by a type
    public List<HurtAssetDatabaseRecord> SearchObjects(string search, Type type = null)
    {
        List<HurtAssetDatabaseRecord> ret = new List<HurtAssetDatabaseRecord>();
        foreach (var record in _objectDatabase)
        {
            if (record.Value.Name.ToLower().Contains(search.ToLower()))
            {
                if (type == null || record.Value.Object.GetType() == type)
                {
                    ret.Add(record.Value);
                }
            }
        }
        return ret;
    }

    // This runs the exhaustive proxy fixup which crawls the reference chains of all objects in the database.
    // This isn't quite as robust as we'd like but it'll do for resolving the most common "I referenced another mod's asset" cases.
    public void ResolveProxyReferencesExhaustive()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // One shared visited set across all roots keeps each object from being walked twice and
        // breaks reference cycles.
        var processed = new HashSet<object>();
        _resolveCount = 0;

        // Make sure we don't have any old callbacks in here
        _postResolutionCallbacks.Clear();

        // Do all the objects registered in the database - GameObjects are walked down their hierarchy
        foreach (var record in _objectLookup)
        {
            GameObject go = record.Value.Object as GameObject;
            if (go != null)
            {
                ResolveProxyGameObject(go, processed, true);
            }
            else
            {
                ResolveProxyReferencesRecursive(record.Value.Object, processed);
            }
        }

        // Now do all the game objects in the active scene.
        List<GameObject> _rootGameObjects = new List<GameObject>();
        // Scene objects are walked after database assets and share the same visited set, so
        // anything already reached through an asset is skipped.
        SceneManager.GetActiveScene().GetRootGameObjects(_rootGameObjects);
        for (int i = 0; i < _rootGameObjects.Count; i++)
        {
            ResolveProxyGameObject(_rootGameObjects[i], processed, true);
        }

        // This pass resolves any objects missed in the root lookup (uber materials)
        foreach (var postCallback in _postResolutionCallbacks)
        {
            postCallback.OnPostProxyResolution();
        }

        // These steps follow the post-resolution callbacks so material building sees fully
        // repaired references.
        SkinnedMeshAttachmentConfiguration.RegisterUberMaterialKeys();
        MeshAttachmentMaterialManager.BuildMaterials();
        MeshAttachmentMaterialManager.RunDispatch();
        MeshAttachmentMaterialManager.Cleanup();
        _postResolutionCallbacks.Clear();

        // Clear cached references
        _blockedFieldsCache.Clear();
        _fieldInfoCache.Clear();

        stopwatch.Stop();
        Debug.Log("Processed " + processed.Count + " objects and resolved " + _resolveCount + " proxy references in " + stopwatch.Elapsed.TotalSeconds.ToString("F") + " seconds.");
    }

#region ProxyResolutionHandler

    private bool FieldBlocked(FieldInfo info)
    {
        bool value;
        if (!_blockedFieldsCache.TryGetValue(info, out value))
        {
            // Determine if this field contains the BlockProxyResolutionAttribute
            var attributes = info.GetCustomAttributes(false);
            value = attributes.Any( o => o is BlockProxyResolutionAttribute);
            _blockedFieldsCache.Add(info, value);
        }
        return value;
    }

    private bool HasBeenProcessed(object obj, HashSet<object> processed)
    {
        // HashSet.Add returns false when present, so this both tests and marks the object in one
        // step.
        return !processed.Add(obj);
    }

    // This recursively looks for proxy references
    public void ResolveProxyReferencesRecursive(object toSearch, HashSet<object> processed)
    {
        if (toSearch == null)
        {
            return;
        }

        if (HasBeenProcessed(toSearch, processed))
        {
            // Object has already been processed
            return;
        }

        UnityEngine.Object uobj = toSearch as UnityEngine.Object;
        if (uobj != null && IsProxy(uobj))
        {
            // Proxy resolution crawls through reference chains. We don't care about proxy objects.
            return;
        }

        var postResolutionCB = toSearch as IPostProxyResolutionCallback;
        if (postResolutionCB != null)
        {
            _postResolutionCallbacks.Add(postResolutionCB);
        }
        var stype = toSearch.GetType();
        List<FieldInfo> fieldInfo = GetProxyFieldsForType(stype);

        // Database records are marked as visited but their fields are never walked.
        if (ReferenceEquals(stype, typeof(HurtAssetDatabaseRecord)))
        {
            return;
        }

        foreach (var fieldInfoData in fieldInfo)
        {
            if (FieldBlocked(fieldInfoData))
            {
                continue;
            }
            _lastObjectName = fieldInfoData.Name;

            // handle arrays
            if (fieldInfoData.FieldType.IsArray && fieldInfoData.FieldType.GetArrayRank() == 1)
            {
                var array = fieldInfoData.GetValue(toSearch);
                if (array == null)
                {
                    continue;
                }
                ResolveProxyArray((Array)array, fieldInfoData, processed);
                continue;
            }

            if (typeof(IList).IsAssignableFrom(fieldInfoData.FieldType))
            {
                var list = fieldInfoData.GetValue(toSearch);
                if (list == null)
                {
                    continue;
                }
                ResolveProxyList((IList)list, fieldInfoData, processed);
                continue;
            }

            // Handle UnityEngine.Objects
            bool isUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(fieldInfoData.FieldType);

            // Determine if this
            bool canFollowReference = ShouldFollowProxyResolution(fieldInfoData);

            if (!canFollowReference && !isUnityObject)
            {
                continue;
            }

            var fieldValue = fieldInfoData.GetValue(toSearch);

            if (fieldValue == null)
            {
                continue;
            }

            if (isUnityObject)
            {
                var unityObject = (UnityEngine.Object)fieldValue;
                UnityEngine.Object resolved = ResolveProxy(unityObject);
                // Reference comparison is used because Unity's == treats destroyed objects as null
                // and ResolveProxy may return null.
                if (!ReferenceEquals(resolved, fieldValue))
                {
                    _resolveCount++;
                    fieldInfoData.SetValue(toSearch, resolved);
                }

                // The original value is walked rather than the resolved one; a GameObject is
                // walked through its components instead of its fields.
                GameObject go = fieldValue as GameObject;
                if (go != null)
                {
                    canFollowReference = false;
                    ResolveProxyGameObject(go, processed);
                }
            }

            if (canFollowReference)
            {
                ResolveProxyReferencesRecursive(fieldValue, processed);
            }
        }

        var cbObject = toSearch as IProxyResolutionCallback;
        if (cbObject != null)
        {
            cbObject.ResolveProxyReferences();
        }
    }

    // Resolves arrays
    private void ResolveProxyArray(Array elements, FieldInfo fieldInfo, HashSet<object> processed)
    {
        var fieldType = fieldInfo.FieldType;
        if (!fieldType.IsArray || !fieldType.HasElementType)
        {
            return;
        }

        var typeElementType = fieldType.GetElementType();
        bool isUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(typeElementType);
        for (int i = 0; i < elements.Length; i++)
        {
            var dataObject = elements.GetValue(i);

            if (isUnityObject)
            {
                var resolved = ResolveProxy((UnityEngine.Object)dataObject);
                if (!ReferenceEquals(resolved, dataObject))
                {
                    _resolveCount++;
                    elements.SetValue(resolved, i);
                }

                GameObject go = dataObject as GameObject;
                if (go != null)
                {
                    ResolveProxyGameObject(go, processed);
                    continue;
                }

            }

            // Whether to recurse depends on the field's array type, not each element, so every
            // element of a followed array is walked.
            if (ShouldFollowProxyResolution(fieldInfo))
            {
                ResolveProxyReferencesRecursive(dataObject, processed);
            }
        }
    }

    // Special case handling to walk down the full GameObject - resolves proxy references left over that would otherwise get lost by the reference walker
    // (this is handling a failure case of the reference system)
    private void ResolveProxyGameObject(GameObject obj, HashSet<object> processed, bool walkChildren = true)
    {
        if (HasBeenProcessed(obj, processed))
        {
            return;
        }

        Component[] components = obj.GetComponents<Component>();

        for (int i = 0; i < components.Length; i++)
        {
            var comp = components[i];
            if (comp == null)
            {
                continue;
            }
            // The Transform only drives walking children; its own fields are not scanned.
            if (comp is Transform)
            {
                if (!walkChildren)
                    continue;

                // Do not ResolveProxyReferencesRecursive here - it is game object meta.
                var t = (Transform)comp;
                for (int j = 0; j < t.childCount; j++)
                {
                    Transform child = t.GetChild(j);
                    if (child == null)
                    {
                        continue;
                    }
                    ResolveProxyGameObject(child.gameObject, processed);
                }
                continue;
            }
            ResolveProxyReferencesRecursive(comp, processed);
        }
    }

    // Special case handling for lists to handle generics - ie List<BoardNode> is not an array at the reflection level.
    private void ResolveProxyList(IList list, FieldInfo fieldInfo, HashSet<object> processed)
    {
        var fieldType = fieldInfo.FieldType;
        // Only exact List<T> fields are walked here; other IList types are skipped entirely.
        if (!fieldType.IsGenericType || fieldType.GetGenericTypeDefinition() != typeof(List<>))
        {
            return;
        }

        var listElementType = fieldType.GetGenericArguments()[0];
        bool isUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(listElementType);
        for (int i = 0; i < list.Count; i++)
        {
            var dataObject = list[i];
            if (isUnityObject)
            {
                var resolved = ResolveProxy((UnityEngine.Object)dataObject);
                if (!ReferenceEquals(resolved, dataObject))
                {
                    _resolveCount++;
                    list[i] = resolved;
                }

                GameObject go = dataObject as GameObject;
                if (go != null)
                {
                    ResolveProxyGameObject(go, processed);
                    continue;
                }
            }


            if (ShouldFollowProxyResolution(fieldInfo))
            {
                ResolveProxyReferencesRecursive(dataObject, processed);
            }
        }
    }

    // This filters fields that might be referenced from any any non-System assembly
    private bool ShouldFollowProxyResolution(FieldInfo fieldInfo)
    {
        var stype = fieldInfo.FieldType;
        // A type with no namespace is taken as game script code worth following; system and engine
        // types with a namespace are not followed unless they are Unity objects or lists.
        return typeof(UnityEngine.Object).IsAssignableFrom(stype) || typeof(IList).IsAssignableFrom(stype) || String.IsNullOrEmpty(stype.Namespace);
    }
    #endregion

    #region Animation Handling

    // Animation events are part of the animation controller asset. This can lead to the proxy resolution not handling them - we handle this explicitly.
    public void ResolveProxyReferencesAnimationControllers()
    {
        // FindObjectsOfTypeAll also returns instances not in any scene, which reaches behaviours
        // held only inside controller assets.
        var behaviours = Resources.FindObjectsOfTypeAll<StateMachineBehaviour>();
        var processed = new HashSet<object>();
        foreach(var anim in behaviours)
        {
            AnimationAudioEvent audioEvent = anim as AnimationAudioEvent;
            if (audioEvent != null && audioEvent.Sound == null)
            {
                Debug.LogWarning("Found missing audio on event: " + audioEvent.name);
            }
            ResolveProxyReferencesRecursive(anim, processed);
        }
    }
    #endregion

    #endregion

    #region Debug
    public bool HasProxy(UnityEngine.Object original)
    {
        // Proxy records store the guid of the real asset, so matching guids finds proxies that
        // stand in for this object.
        string guid = GetGuid(original);
        foreach (var entry in _proxyLookup)
        {
            HurtAssetDatabaseRecord record = entry.Value;
            if (record.Guid == guid)
            {
                return true;
            }
        }
        return false;
    }
    #endregion




    // Asset overrides for uber textures/materials conflating with other mods.


    // This examines the list of proxies to try to set up any associations with asset overrides and fixes them on the main thread at the end of an import operation.
    public void ApplyAssetOverrides()
    {
        foreach (var entry in _assetReplacementList)
        {
            var replacementGuid = entry.Value.Guid;
            HurtAssetDatabaseRecord replacedRecord;
            // The key names the object that is replaced, and the queued record's own guid names
            // the record whose object replaces it.
            if (!_objectDatabase.TryGetValue(entry.Key, out replacedRecord))
            {
                Debug.Log("Asset override failed to find object to replace " + entry.Key + " for record " + entry.Value.Name + " from mod " + entry.Value.ProxyWorkshopName);
                continue;
            }
            HurtAssetDatabaseRecord replacementRecord;
            if (!_objectDatabase.TryGetValue(replacementGuid, out replacementRecord))
            {
                Debug.Log("Asset override failed to find target guid " + replacementGuid + " for record " + entry.Value.Name + " from mod " + entry.Value.ProxyWorkshopName);
                continue;
            }
            // The old object is kept as the override key so later ResolveProxy calls redirect
            // references still holding it.
            _overrideLookup[replacedRecord.Object] = replacementRecord;
            // The record now points at the replacement object, so guid lookups return the
            // replacement too.
            replacedRecord.Object = replacementRecord.Object;
        }
    }


}
