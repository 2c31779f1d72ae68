/*
 * Builds lookup tables for construction attachments at initialization and hands out their prefabs,
 * hidden working instances and compact ushort indexes. Initialize empties every table, loads
 * attachments in the runtime database's order, registers each under its identifier and local
 * attachment type, sorts the lists, and then adds a removal item entry. An attachment's index is
 * its list position at the moment it is added, so sorting afterwards reorders
 * ConstructionAttachments but leaves the index mapping unchanged. Working instances are created on
 * first request per prefab, kept inactive under the manager and across scene loads, and are
 * destroyed only by ClearData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ConstructionAttachmentManager : Singleton<ConstructionAttachmentManager>
{
    //set manually to get it instantiated in multiplayer
    [NonSerialized]
    public NetworkInstantiateConfig RemovalItemPrefab = null;

    /// <summary>
    /// References all IConstructionAttachment.
    /// </summary>
    public List<IConstructionAttachment> ConstructionAttachments = new List<IConstructionAttachment>();

    /// <summary>
    /// Allows us to search for working instances of ConstructionAttachment
    /// 
    /// Key: Prefab
    /// Value: Working Instance
    /// </summary>
    private Dictionary<GameObject, IConstructionAttachment> _attachmentWorkingInstances = new Dictionary<GameObject, IConstructionAttachment>();

    /// <summary>
    /// Allows us to search for prefabs of ConstructionAttachment
    /// 
    /// Key: PrefabIdentifier
    /// Value: Prefab
    /// </summary>
    private Dictionary<ConstructionAttachmentIdentifier, NetworkInstantiateConfig> _attachmentPrefabMapping = new Dictionary<ConstructionAttachmentIdentifier, NetworkInstantiateConfig>();

    /// <summary>
    /// Allows us to search for ConstructionAttachments or prefabs.
    /// 
    /// Key 1: HeightKey + MaterialKey + PlacementMode + SizeKey of ConstructionAttachment
    /// Key 2: Focussed Type (For default only) Defaults 0 if ConstructionAttachment isn't a default.
    /// </summary>
    private Dictionary<ConstructionAttachmentIdentifier, Dictionary<ushort, IConstructionAttachment>> _constructionAttachmentMapping = new Dictionary<ConstructionAttachmentIdentifier, Dictionary<ushort, IConstructionAttachment>>();

    /// <summary>
    /// Two-way map between an attachment's position in ConstructionAttachments at add time and its
    /// identifier; GetIdentifierFromIndex and GetIndexFromIdentifier each read one direction.
    /// </summary>
    private SymmetricDictionary<ushort, ConstructionAttachmentIdentifier>   _identifierIndexMapping = new SymmetricDictionary<ushort, ConstructionAttachmentIdentifier>();

    /// <summary>
    /// Holds identifiers whose properties set ShowInBrowser, plus the removal item entry;
    /// ResortConstructionAttachments replaces it with a reordered list.
    /// </summary>
    [NonSerialized]
    public List<ConstructionAttachmentIdentifier> BrowserAttachmentIdentifiers = new List<ConstructionAttachmentIdentifier>();

    /// <summary>
    /// Empties all six collections so Initialize can rebuild from scratch; unlike ClearData, it
    /// drops cached working instances from the lookup without destroying their objects.
    /// </summary>
    private void Reset()
    {
        ConstructionAttachments.Clear();
        _attachmentWorkingInstances.Clear();
        _attachmentPrefabMapping.Clear();
        _constructionAttachmentMapping.Clear();
        _identifierIndexMapping.Clear();
        BrowserAttachmentIdentifiers.Clear();
    }

    /// <summary>
    /// The order matters: sorting runs before SetupSpecialConstructionItems, so the removal item
    /// sits at the end of BrowserAttachmentIdentifiers until ResortConstructionAttachments is
    /// called again.
    /// </summary>
    public void Initialize()
    {
        Reset();
        LoadConstructionAttachments();
        ResortConstructionAttachments();
        SetupSpecialConstructionItems();
    }

    /// <summary>
    /// Loads all IConstructionAttachments we can find and adds them.
    /// </summary>
    private void LoadConstructionAttachments()
    {
        var attachments = new List<IConstructionAttachment>();
        // The database's ordering decides the add order and therefore each attachment's index.
        Singleton<RuntimeHurtDB>.Instance.GetOrderedGameObjectsWithComponent(attachments);
        for (int i = 0; i < attachments.Count; i++)
        {
            AddConstructionAttachment(attachments[i]);
        }
    }

    public void ResortConstructionAttachments()
    {
        // Uses the sorter's four ordinal key comparisons; List.Sort is unstable, so attachments
        // with equal keys may swap places.
        ConstructionAttachments.Sort(new ConstructionAttachmentSorter());

        // LINQ OrderBy is stable, so browser entries that tie on Priority and all four keys keep
        // their registration order.
        BrowserAttachmentIdentifiers = BrowserAttachmentIdentifiers.OrderBy(identifier => identifier.Priority)
            .ThenBy(identifier => identifier.PrefabKey)
            .ThenBy(identifier => identifier.PlacementMode)
            .ThenBy(identifier => identifier.SizeKey)
            .ThenBy(identifier => identifier.MaterialKey).ToList();
    }

    public void AddConstructionAttachment(IConstructionAttachment attachment)
    {
        // After this Add, the index becomes Count - 1; for example, the third attachment gets 2.
        // The cast to ushort wraps past 65535 entries. The index is stored even when registration
        // below logs an error and returns early.
        ConstructionAttachments.Add(attachment);
        RegisterConstructionAttachment(attachment);

        //this only works since it is used at initialization, this needs to sequential with the server for multiplayer!
        _identifierIndexMapping[(ushort) (ConstructionAttachments.Count - 1)] = attachment.GetIdentifier();
    }

    /// <summary>
    /// Registration stops with only an error log when the prefab is null, or when the identifier
    /// already has an attachment for the same local type, in which case the first one registered
    /// wins.
    /// </summary>
    private void RegisterConstructionAttachment(IConstructionAttachment constructionAttachment)
    {
        GameObject prefab = constructionAttachment.GetConstructionAttachmentProperties().ConstructionPrefab;
        if (prefab == null)
        {
            Debug.LogError("ConstructionPrefab was null for " + constructionAttachment.GetGameObject().name, constructionAttachment.GetGameObject());
            return;
        }

        var identifier = constructionAttachment.GetIdentifier();
        // An empty PrefabKey is only logged; registration continues with that identifier.
        constructionAttachment.InitInheritance();
        // One should only configure key's in the construction attachment's inheritance !!!
        if (string.IsNullOrEmpty(identifier.PrefabKey))
        {
            Debug.LogError("PrefabKey was null or empty for constructionAttachment " + constructionAttachment.GetGameObject(), constructionAttachment.GetGameObject());
        }

        Dictionary<ushort, IConstructionAttachment> attachmentForKey;
        // The inner dictionary for an identifier is created the first time that identifier is
        // seen, so later attachments that share the identifier but differ in local type go into
        // the same inner map.
        if (!_constructionAttachmentMapping.TryGetValue(identifier, out attachmentForKey))
        {
            attachmentForKey = new Dictionary<ushort, IConstructionAttachment>();
            _constructionAttachmentMapping[identifier] = attachmentForKey;
        }

        var localAttachmentType = constructionAttachment.GetLocalAttachmentType();
        // A rejected duplicate still keeps its list entry and index, but it can't be reached
        // through identifier and local type.
        if (attachmentForKey.ContainsKey(localAttachmentType))
        {
            Debug.LogError($"Conflicting identifier ({identifier}) on attachment {constructionAttachment.GetGameObject().name}", constructionAttachment.GetGameObject());
            return;
        }

        attachmentForKey.Add(localAttachmentType, constructionAttachment);
        // The last attachment registered for an identifier sets its prefab entry. GetComponent
        // yields null when the prefab has no NetworkInstantiateConfig.
        _attachmentPrefabMapping[identifier] = prefab.GetComponent<NetworkInstantiateConfig>();
        // An identifier is added once per registered attachment that shows in the browser, so
        // several local types that share an identifier add it several times.
        if (constructionAttachment.GetConstructionAttachmentProperties().ShowInBrowser)
        {
            BrowserAttachmentIdentifiers.Add(identifier);
        }
    }

    /// <summary>
    /// Adds nothing when the reference list or its removal prefab is missing. The removal entry
    /// gets a prefab and an empty inner map but no index, so an identifier-based working-instance
    /// lookup logs an error and returns null for it, and GetIndexFromIdentifier returns
    /// ushort.MaxValue for it.
    /// </summary>
    private void SetupSpecialConstructionItems()
    {
        var refList = Singleton<RuntimeAssetManager>.Instance.RefList;
        if (refList == null)
        {
            return;
        }

        RemovalItemPrefab = Singleton<RuntimeAssetManager>.Instance.RefList.RemovalConstructionItemPrefab;
        if (RemovalItemPrefab == null)
        {
            return;
        }

        var fakeId = new ConstructionAttachmentIdentifier("RemovalItem", string.Empty, string.Empty, string.Empty, ushort.MaxValue);
        _attachmentPrefabMapping[fakeId] = RemovalItemPrefab;
        _constructionAttachmentMapping[fakeId] = new Dictionary<ushort, IConstructionAttachment>();
        BrowserAttachmentIdentifiers.Add(fakeId);
    }

    /// <summary>
    /// Gets the attachment prefabs by their identifier.
    /// 
    /// NOTE: Do not use the returned items as working instances. Use GetConstructionAttachmentWorkingInstance for that.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    public Dictionary<ushort, IConstructionAttachment> GetAttachmentPrefabsFromIdentifier(ConstructionAttachmentIdentifier identifier)
    {
        // On a miss the error is logged and the out value, null, is returned, which callers such
        // as the identifier overload of GetConstructionAttachmentWorkingInstance check for.
        Dictionary<ushort, IConstructionAttachment> attachmentPrefabs;
        if (!_constructionAttachmentMapping.TryGetValue(identifier, out attachmentPrefabs))
        {
            Debug.LogError("Failed to find ConstructionAttachments with identifier " + identifier);
        }
        return attachmentPrefabs;
    }

    /// <summary>
    /// Retrieves the construction attachment working instance by its prefab's key.
    /// </summary>
    /// <returns>The construction attachment working instance.</returns>
    /// <param name="prefab">Prefab.</param>
    public IConstructionAttachment GetConstructionAttachmentWorkingInstance(GameObject prefab)
    {
        // GetComponentByInterface does an internal null-check, but it's wrongly unity's, which is why it doesn't catch on null objects as well.
        IConstructionAttachment attachment;
        // The cache is keyed by the prefab GameObject, so each prefab gets exactly one working
        // instance.
        _attachmentWorkingInstances.TryGetValue(prefab, out attachment);
        if (attachment == null || attachment.Equals(default(IConstructionAttachment)))
        {
            // The instance is spawned at the origin, marked to survive scene loads, deactivated
            // and parented under the manager; Initialize runs once here and never again on later
            // cache hits.
            var workingInstance = UnityEngine.Object.Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity);
            DontDestroyOnLoad(workingInstance);
            workingInstance.SetActive(false);
            workingInstance.transform.SetParent(this.transform);
            attachment = workingInstance.GetComponentByInterface<IConstructionAttachment>();
            attachment.Initialize();
            _attachmentWorkingInstances[prefab] = attachment;
        }
        return attachment;
    }

    /// <summary>
    /// Resolves in two steps: identifier to inner map, then focusedType to a registered prefab
    /// attachment, whose GameObject then selects or creates the cached working instance. Any miss
    /// returns null.
    /// </summary>
    public IConstructionAttachment GetConstructionAttachmentWorkingInstance(ConstructionAttachmentIdentifier identifier, ushort focusedType)
    {
        var attachmentPrefabs = GetAttachmentPrefabsFromIdentifier(identifier);
        if (attachmentPrefabs == null)
        {
            return null;
        }

        if (!attachmentPrefabs.ContainsKey(focusedType))
        {
            Debug.LogError($"ConstructionAttachment prefab {identifier} didn't seem to contain local attachment type {AttachmentPointTypeManager.Get(focusedType)}");
            return null;
        }

        var constructionAttachment = attachmentPrefabs[focusedType];
        var workingInstance = GetConstructionAttachmentWorkingInstance(constructionAttachment.GetGameObject());
        if (workingInstance == null)
        {
            Debug.Log("Unknown Attachment Prefab");
            return null;
        }

        return workingInstance;
    }

    /// <summary>
    /// On a miss, logs whether the identifier is empty and returns null; on a hit, returns the
    /// stored config, which may itself be null.
    /// </summary>
    public NetworkInstantiateConfig GetAttachmentPrefab(ConstructionAttachmentIdentifier prefabIdentifier)
    {
        NetworkInstantiateConfig prefab;
        if (!_attachmentPrefabMapping.TryGetValue(prefabIdentifier, out prefab))
        {
            Debug.LogError($"Failed to find Attachment Prefab name for identifier {prefabIdentifier}. IsEmpty: {prefabIdentifier.IsEmpty()}");
            return null;
        }

        return _attachmentPrefabMapping[prefabIdentifier];
    }

    /// <summary>
    /// On a miss the default identifier is returned, so callers must not treat a default value as a
    /// real entry.
    /// </summary>
    public ConstructionAttachmentIdentifier GetIdentifierFromIndex(ushort index)
    {
        ConstructionAttachmentIdentifier id;
        if (!_identifierIndexMapping.TryGetValue(index, out id))
        {
            Debug.LogError($"Failed to find ConstructionAttachmentIdentifier mapped to index {index}");
            return default(ConstructionAttachmentIdentifier);
        }

        return id;
    }

    /// <summary>
    /// ushort.MaxValue is the miss value; it can't be told apart from a real index of 65535.
    /// </summary>
    public ushort GetIndexFromIdentifier(ConstructionAttachmentIdentifier id)
    {
        ushort index;
        if (!_identifierIndexMapping.TryGetValue(id, out index))
        {
            Debug.LogError($"Failed to find index mapped to identifier {id}");
            return ushort.MaxValue;
        }

        return index;
    }

    /// <summary>
    /// Unlike Reset, this destroys every working instance's GameObject before emptying the tables;
    /// RemovalItemPrefab is left as it is.
    /// </summary>
    public void ClearData()
    {
        foreach (var workingInstance in _attachmentWorkingInstances)
        {
            Destroy(workingInstance.Value.GetGameObject());
        }

        // actually should not be required, since it is reset at next level load anyways
        BrowserAttachmentIdentifiers.Clear();
        _attachmentPrefabMapping.Clear();
        _attachmentWorkingInstances.Clear();
        _identifierIndexMapping.Clear();
        ConstructionAttachments.Clear();
        _constructionAttachmentMapping.Clear();
    }

    /// <summary>
    /// The instances stay cached, so a later GetConstructionAttachmentWorkingInstance call reuses
    /// them still inactive.
    /// </summary>
    public void DisableAllWorkingInstances()
    {
        foreach (var workingInstance in _attachmentWorkingInstances)
        {
            workingInstance.Value.GetGameObject().SetActive(false);
        }
    }

    #region SDK Dev Functionality

    public string DumpIds()
    {
        var result = new StringBuilder("Construction Attachment Ids:\n");
        // Walks the index side of the symmetric map and writes one "index : identifier" line per
        // entry, in the order the enumerator yields them.
        var enumerator = _identifierIndexMapping.GetFirstEnumerator();
        while (enumerator.MoveNext())
        {
            result.AppendLine($"{enumerator.Current.Key} : {enumerator.Current.Value}");
        }
        return result.ToString();
    }

    #endregion
}
