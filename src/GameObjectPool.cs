/*
 * Reuses instantiated copies of prefabs instead of destroying them. Each prefab has a queue of
 * inactive copies, and every copy created here is recorded against its prefab, which is how
 * ReturnObject finds the right queue. PoolObject prewarms a queue over several frames.
 * GetPooledObject dequeues or instantiates, and ReturnObject deactivates a copy and parents it
 * under the pool. Copies get an OnPoolInstantiate message when created and each time they are
 * taken, and OnPoolDestroy on return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class GameObjectPoolAttribute : Attribute
{
    public int MaxPool = 10;
}

public class GameObjectPool : Singleton<GameObjectPool>
{
    public const int INITIAL_POOL = 10;
    /// <summary>
    /// Keyed by prefab asset; holds only inactive copies waiting to be reused.
    /// </summary>
    readonly Dictionary<GameObject, Queue<GameObject>> _inactivePrefabBased = new Dictionary<GameObject, Queue<GameObject>>();

    /// <summary>
    /// Maps each copy made here to its source prefab; copies in use stay in this map too.
    /// </summary>
    private Dictionary<GameObject, GameObject> _prefabMapping = new Dictionary<GameObject, GameObject>();

    public void PoolObject([NotNull] GameObject prefab, int initialCount = INITIAL_POOL)
    {
        if (prefab == null)
        {
            return;
        }

        StartCoroutine(PoolObjectInteral(prefab, initialCount));
    }

    IEnumerator PoolObjectInteral([NotNull] GameObject prefab, int initialCount)
    {
        // Re-initialising only logs an error and then replaces the queue, so copies already queued
        // are no longer reachable from it.
        if (_inactivePrefabBased.ContainsKey(prefab))
            Debug.LogError(string.Format("Prefab pool already initialised for {0}", prefab));

        var inactiveList = new Queue<GameObject>();
        _inactivePrefabBased[prefab] = inactiveList;
        
        for (var i = 0; i < initialCount; i++)
        {
            GameObject newObj = Instantiate(prefab);
            DontDestroyOnLoad(newObj);

            _prefabMapping[newObj] = prefab;
            
            newObj.SendMessage("OnPoolInstantiate", SendMessageOptions.DontRequireReceiver);
         
            newObj.SetActive(false);
            newObj.transform.SetParent(this.transform);
            inactiveList.Enqueue(newObj);

            // One instance per frame, so prewarming N copies takes N frames; requests made
            // meanwhile may find the queue short and instantiate extra copies.
            yield return null;
        }

        yield break;
    }

    [CanBeNull]
    public GameObject GetPooledObject(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        Queue<GameObject> inactiveObjects;
        if (!_inactivePrefabBased.TryGetValue(prefab, out inactiveObjects))
        {
            inactiveObjects = new Queue<GameObject>();
            _inactivePrefabBased[prefab] = inactiveObjects;
        }

        // With an empty queue a new copy is returned directly, without being parented under the
        // pool.
        if (inactiveObjects.Count == 0)
        {
            var newObj = Instantiate(prefab);
            DontDestroyOnLoad(newObj);

            _prefabMapping[newObj] = prefab;
            
            newObj.SendMessage("OnPoolInstantiate", SendMessageOptions.DontRequireReceiver);

            return newObj;
        }


        var obj = inactiveObjects.Dequeue();

        // A queued copy destroyed elsewhere compares equal to null through Unity's overloaded ==,
        // so a replacement is made.
        if (obj == null)
        {
            obj = Instantiate(prefab);
            DontDestroyOnLoad(obj);

            _prefabMapping[obj] = prefab;

            Debug.Log("Item from pool was null, instantiating");
        }

        obj.SetActive(true);
        obj.SendMessage("OnPoolInstantiate", SendMessageOptions.DontRequireReceiver);
        return obj;
    }

    public void ReturnObject([NotNull] GameObject obj)
    {
        obj.SendMessage("OnPoolDestroy", SendMessageOptions.DontRequireReceiver);
        GameObject prefab;
        // Objects not created by this pool are destroyed instead of queued.
        if (!_prefabMapping.TryGetValue(obj, out prefab))
        {
            Destroy(obj);
            return;
        }

        obj.transform.SetParent(transform);
        obj.SetActive(false);
        _inactivePrefabBased[prefab].Enqueue(obj);
    }

    public void DestroyAllPools()
    {

        // Keys are collected before destroying, and the list includes copies currently in use as
        // well as queued ones.
        var scheduledForDestroyGameObjects = new List<GameObject>();

        using (var itr = _prefabMapping.GetEnumerator())
        {
            while (itr.MoveNext())
            {
                scheduledForDestroyGameObjects.Add(itr.Current.Key);
            }
        }

        for (int i = 0; i < scheduledForDestroyGameObjects.Count; ++i)
        {
            Destroy(scheduledForDestroyGameObjects[i]);
        }

        _inactivePrefabBased.Clear();
        _prefabMapping.Clear();
    }
}
