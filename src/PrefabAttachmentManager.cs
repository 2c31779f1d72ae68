/*
 * Keeps a list of bone transforms for a Skeleton asset and parents pooled prefab instances onto
 * those bones. Awake builds the bone list by finding, by name, each bone in Skeleton.Bones
 * anywhere under this object. An index into the list means the same bone as that index in
 * Skeleton.Bones. InstantiatePrefab takes an instance from GameObjectPool, places it on a bone and
 * records it under the bone index in _boneLookup. RemovePrefab and OnNetDestroy give the recorded
 * instances back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class PrefabAttachmentManager : HurtMonoBehavior
{
    /// <summary>
    /// Maps a bone index to the pooled instances attached to that bone, in the order they were
    /// attached. An entry is created on the first attach to a bone and is never removed.
    /// </summary>
    private Dictionary<int, List<GameObject>> _boneLookup;

    private void Awake()
    {
        // Runs before _boneLookup and _stats are assigned, so InitializeSkeleton must not depend
        // on either field.
        InitializeSkeleton();
        _boneLookup = new Dictionary<int, List<GameObject>>();
        _stats = GetComponent<EntityStats>();
    }

    public Skeleton Skeleton;

    [SerializeField]
    private List<Transform> _bones = new List<Transform>();

    private EntityStats _stats;

    /// <summary>
    /// Assigning the same skeleton again does nothing. A different skeleton empties the list first,
    /// because InitializeSkeleton skips the rebuild while the list holds any entry.
    /// </summary>
    public void SetSkeleton(Skeleton skeleton)
    {
        if (skeleton == Skeleton)
        {
            return;
        }
        Skeleton = skeleton;
        _bones.Clear();
        InitializeSkeleton();
    }

    /// <summary>
    /// In play mode, bones that were already destroyed are skipped. In the editor, DestroyImmediate
    /// is used because deferred Destroy is not allowed outside play mode.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < _bones.Count; i++)
        {
            if (Application.isPlaying)
            {
                if (_bones[i])
                {
                    Destroy(_bones[i].gameObject);
                }
            }
            else
            {
                DestroyImmediate(_bones[i].gameObject);
            }
        }
        _bones.Clear();
    }

    [ContextMenu("build skeleton references")]
    private void InitializeSkeleton()
    {
        if (Skeleton == null)
        {
            // nothing to build with!
            return;
        }
        // The list persists through serialization, so bones found in the editor through the
        // context menu are reused at runtime.
        if (_bones != null && _bones.Count > 0)
        {
            // already built, skip
            return;
        }

        Clear();

        // Bones are added in Skeleton.Bones order, which keeps list indices aligned with skeleton
        // indices. If a name is not found, the search stops and the bones found so far stay in the
        // list. Later calls then skip the rebuild because the list is not empty.
        for (int i = 0; i < Skeleton.Bones.Length; i++)
        {
            Transform bone = transform.FindDeepChild(Skeleton.Bones[i].Name);
            if (bone != null)
            {
                Debug.Log("found " + bone.name, bone);
                _bones.Add(bone);
            }
            else
            {
                Debug.LogError(Skeleton.Bones[i].Name + " not found in skeleton!", gameObject);
                return;
            }
        }
        Debug.Log("skeleton successfully created", gameObject);
    }

    /// <summary>
    /// Every recorded instance on every bone goes back to the pool. The lists are emptied, but
    /// their bone keys stay in _boneLookup.
    /// </summary>
    private void OnNetDestroy()
    {
        var iter = _boneLookup.GetEnumerator();
        while (iter.MoveNext())
        {
            for (int i = 0; i < iter.Current.Value.Count; i++)
            {
                Singleton<GameObjectPool>.Instance.ReturnObject(iter.Current.Value[i]);
            }
            iter.Current.Value.Clear();
        }
        iter.Dispose();
    }

    /// <summary>
    /// boneIndex must be a valid index into the bone list, since it is used directly. A hitbox on
    /// the instance is linked to this object's network view and stats.
    /// </summary>
    public void InstantiatePrefab(GameObject prefab, int boneIndex, Vector3 offsetPosition, Vector3 offsetRotation, Vector3 multiplyScale)
    {
        Transform bone = _bones[boneIndex];
        GameObject instance = Singleton<GameObjectPool>.Instance.GetPooledObject(prefab);
        var identifier = instance.GetComponent<HitboxIdentifier>();
        if (identifier != null)
        {
            identifier.NetworkView = this.networkView;
            identifier.Stats = _stats;
        }

        Transform instanceTransform = instance.transform;
        instanceTransform.SetParent(bone);
        instanceTransform.localPosition = offsetPosition;
        instanceTransform.localEulerAngles = offsetRotation;
        // Multiplies the instance's current local scale component by component. For example, (1,
        // 2, 1) times (2, 0.5, 1) gives (2, 1, 1).
        Vector3 newScale = instanceTransform.localScale;
        newScale.x = newScale.x * multiplyScale.x;
        newScale.y = newScale.y * multiplyScale.y;
        newScale.z = newScale.z * multiplyScale.z;
        instanceTransform.localScale = newScale;

        List<GameObject> prefabsOnBone;
        if (!_boneLookup.TryGetValue(boneIndex, out prefabsOnBone))
        {
            prefabsOnBone = new List<GameObject>();
            _boneLookup.Add(boneIndex, prefabsOnBone);
        }
        prefabsOnBone.Add(instance);
    }

    public void RemovePrefab(GameObject prefab, int boneIndex)
    {
        List<GameObject> prefabsOnBone;
        if (!_boneLookup.TryGetValue(boneIndex, out prefabsOnBone))
        {
            Debug.LogError("no instanced prefabs found on " + _bones[boneIndex].name, _bones[boneIndex]);
            return;
        }
        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        // Matching is by substring of the name, so every instance whose name contains the prefab's
        // name is removed. Removing "Helmet" also returns "HelmetVisor".
        for (int i = prefabsOnBone.Count -1; i >= 0; i--)
        {
            if (prefabsOnBone[i].name.Contains(prefab.name))
            {
                Singleton<GameObjectPool>.Instance.ReturnObject(prefabsOnBone[i]);
                prefabsOnBone.RemoveAt(i);
            }
        }
    }
}
