using System.Collections.Generic;
using UnityEngine;

// Stores disabled Projectile hits to prevent Destroy calls
// allows us to pool them and recycle them
[SDKScript(Full=true)]
public class DisabledTransformStore : Singleton<DisabledTransformStore>
{
    private Dictionary<Transform, OriginalGameObjectState> _store;
    private Transform _storeParent;

    public override void Awake()
    {
        base.Awake();

        _storeParent = transform;
        _store = new Dictionary<Transform, OriginalGameObjectState>();
    }

    public void StoreTransform(Transform trans, bool destroyOnReset)
    {
        if(trans == null)
        {
            return;
        }
        // Storing twice is ignored so the first saved parent and pose are kept.
        if (_store.ContainsKey(trans))
        {
            return;
        }

        OriginalGameObjectState state = new OriginalGameObjectState()
        {
            Parent = trans.parent,
            Position = trans.localPosition,
            Rotation = trans.localRotation,
            DestroyOnReset = destroyOnReset,
        };

        _store.Add(trans, state);

        // false keeps local values, so the object keeps its local pose under the store.
        trans.SetParent(_storeParent, false);
        trans.gameObject.SetActive(false);
    }

    public void RestoreTransform(Transform trans)
    {
        if (trans == null)
        {
            return;
        }

        OriginalGameObjectState state;
        if (_store.TryGetValue(trans, out state))
        {
            if (state.Parent == null)
            {
                Debug.Log("Original parent is now null");
            }

            // The saved local position and rotation are not reapplied; a null parent moves it to
            // the scene root.
            trans.SetParent(state.Parent, false);
            trans.gameObject.SetActive(true);
            _store.Remove(trans);
        }
    }

    public void SetStored(Transform trans, bool isStored, bool destroyOnReset = false)
    {
        if (isStored)
        {
            StoreTransform(trans, destroyOnReset);
        }
        else
        {
            RestoreTransform(trans);
        }
    }

    public void DestroyIfStored(Transform trans)
    {
        if (trans == null || trans.gameObject == null)
        {
            return;
        }
        if (_store.ContainsKey(trans))
        {
            // The entry stays in _store with a destroyed key until DestroyAllPools skips it.
            Destroy(trans.gameObject);
        }
    }

    // Called on level end, only pools flagged to destroy on reset are destroyed
    // Other things in there are ragdolls or something
    // This could have serious performance gains
    public void DestroyAllPools()
    {
        // Stop the loop from running. You can't modify the collection as the enumerator is in use
        List<GameObject> gos = new List<GameObject>();
        foreach (KeyValuePair<Transform, OriginalGameObjectState> kvp in _store)
        {
            // Unity's bool check skips keys already destroyed.
            if (kvp.Key)
            {
                if (kvp.Value.DestroyOnReset)
                {
                    gos.Add(kvp.Key.gameObject);
                }
            }
        }

        // destroy all our items
        for (int i = 0; i < gos.Count; i++)
        {
            if (!gos[i])
            {
                continue;
            }
            _store.Remove(gos[i].transform);
            Destroy(gos[i]);
        }
    }
}
