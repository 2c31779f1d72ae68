/*
 * Keeps a queue of reusable instances for each plain C# class and creates them by reflection
 * through parameterless constructors. GetTypePool creates a type's queue on first use. It fills
 * the queue with the type's PoolAttribute InitialPool count, or 5 if the type has no attribute,
 * and records that count as the type's capacity. GetNewInstance refills the queue whenever fewer
 * than 20 instances remain, doubling the recorded capacity each time. Instances implementing
 * IRefCounted are acquired when handed out and go back into the queue only when Release returns
 * true. Types derived from UnityEngine.Object are rejected with an exception.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// Provides an object pool interface for c# objects
/// Any class that is marked with [Pool] can be instantiated or released through this class.
/// As with any pool, it is your responsibility to release instances back to the pool.
///
/// </summary>
[SDKScriptAttribute(Full = true)]
public class ClassInstancePool : Singleton<ClassInstancePool>
{
    /// <summary>
    /// Free instances per type; being queues, released objects are handed out again in the order
    /// they came back.
    /// </summary>
    readonly Dictionary<Type, Queue<Object>> _classPool;
    /// <summary>
    /// Recorded capacity per type, not the free count: it starts at the initial pool size, is the
    /// batch size of the next expansion, then doubles, and is what the dump methods report.
    /// </summary>
    readonly Dictionary<Type, int> _totalCapacity;
    readonly Type _poolAttribute;

    /// <summary>
    /// Both dictionaries use TypeComparer, which compares Type keys with ==.
    /// </summary>
    protected ClassInstancePool()
    {
        // Use a special comparer so we can compare Types by reference quickly
        _classPool = new Dictionary<Type, Queue<Object>>(new TypeComparer());
        _totalCapacity = new Dictionary<Type, int>(new TypeComparer());
        _poolAttribute = typeof(PoolAttribute); //cache this for speed
    }

    /// <summary>
    /// Builds pools upfront for attributed types, so their first GetNewInstance does not pay for
    /// creating the initial batch.
    /// </summary>
    public void EagerAllocate()
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (Type type in assembly.GetTypes())
            {
                var attribute = Attribute.GetCustomAttribute(type, _poolAttribute);
                if (attribute == null)
                {
                    continue;
                }

                var pa = (PoolAttribute) attribute;
                // Lazy types are skipped here and get their queue when first requested or
                // released.
                if (pa.Lazy)
                {
                    continue;
                }

                GetTypePool(type);
            }
        }
    }

    [NotNull]
    public T GetNewInstance<T>() where T : new()
    {
        // The new() constraint matches the reflection path, which relies on
        // Activator.CreateInstance needing a parameterless constructor.
        return (T) GetNewInstance(typeof (T));
    }

    public object GetNewInstance(Type type)
    {
        var typePool = GetTypePool(type);

        //If capacity's getting small, grab a new batch
        if (typePool.Count < 20)
        {
            // With capacity 5, the first call sees 5 < 20, adds 5 and hands one out (9 left,
            // capacity 10). The second adds 10 (18 left, capacity 20), the third adds 20 (37 left,
            // capacity 40), and the fourth does not expand.
            ExpandTypePool(typePool, type);

            // Because capacity doubles, once it passes 10000 this warning repeats on every later
            // expansion.
            if (_totalCapacity[type] > 10000)
                Debug.LogWarning("Generic " + type.Name + " pool getting very large " + _totalCapacity[type]);
        }

        var instance = typePool.Dequeue();

        var refc = instance as IRefCounted;
        if (refc != null)
        {
            int refCount = refc.Acquire();
            // A freshly pooled object is expected to report 1 after Acquire; any other count is
            // only logged and the instance is still returned.
            if (refCount != 1)
            {
                Debug.LogWarning("Refcounted class + " + refc.GetType().Name + " from pool not 0 on allocation " + refCount);
            }
        }

        return instance;
    }

    private void ExpandTypePool(Queue<object> typePool, Type type)
    {
        var itemsToAdd = _totalCapacity[type];
        for (int i = 0; i < itemsToAdd; i++)
        {
            object instance = Activator.CreateInstance(type);
            typePool.Enqueue(instance);
        }
        _totalCapacity[type] = itemsToAdd*2;
    }

    /// <summary>
    /// Queues under the given type rather than the instance's runtime type, so the object is put
    /// back wherever the caller says.
    /// </summary>
    public void ReleaseInstance(Type type, object instance)
    {
        var refc = (instance as IRefCounted);
        if (refc != null)
        {
            if (refc.Release())
            {
                GetTypePool(type).Enqueue(instance);
            }
            return;
        }

        GetTypePool(type).Enqueue(instance);
    }

    /// <summary>
    /// Uses the runtime type, so a derived instance returns to its own type's queue; null is
    /// ignored.
    /// </summary>
    public void ReleaseInstance(object instance)
    {
        if (instance == null)
        {
            return;
        }

        Type type = instance.GetType();
        var refc = instance as IRefCounted;
        if (refc != null)
        {
            if (refc.Release())
            {
                GetTypePool(type).Enqueue(instance);
            }
            return;
        }

        var typePool = GetTypePool(type);
        typePool.Enqueue(instance);
    }

    /// <summary>
    /// Uses the static type T, so a derived instance passed as its base type goes into the base
    /// type's queue.
    /// </summary>
    public void ReleaseInstanceExplicit<T>(T instance)
    {
        if (instance == null)
        {
            return;
        }

        Type type = typeof (T);
        var refc = instance as IRefCounted;
        if (refc != null)
        {
            if (refc.Release())
            {
                GetTypePool(type).Enqueue(instance);
            }
            return;
        }

        var typePool = GetTypePool(type);
        typePool.Enqueue(instance);
    }

    private Queue<object> GetTypePool(Type type)
    {
        if (typeof (UnityEngine.Object).IsAssignableFrom(type))
        {
            throw new Exception("Don't use ClassInstancePool for UnityEngine.Objects! Use UnityEngine.Destroy");
        }

        Queue<object> stack;
        if (!_classPool.TryGetValue(type, out stack))
        {
            // A missing attribute gives the default initial size of 5.
            var genericAttr = Attribute.GetCustomAttribute(type, _poolAttribute) as PoolAttribute;
            int poolSize = 5;
            if (genericAttr != null)
            {
                poolSize = genericAttr.InitialPool;
            }

            stack = new Queue<object>(poolSize);
            _classPool[type] = stack;
            _totalCapacity[type] = poolSize;

            HashSet<object> addedItem = new HashSet<object>();
            for (int i = 0; i < poolSize; i++)
            {
                var newInstance = Activator.CreateInstance(type);
                addedItem.Add(newInstance);
                stack.Enqueue(newInstance);
            }
        }

        return stack;
    }

    /// <summary>
    /// Reports free instances only, and 0 for a type never pooled, without creating its queue.
    /// </summary>
    public int GetCount(Type type)
    {
        Queue<object> stack;
        if (!_classPool.TryGetValue(type, out stack))
        {
            return 0;
        }

        return stack.Count;
    }

    /// <summary>
    /// Prints recorded capacity per type, not how many instances are currently free.
    /// </summary>
    public void DumpPoolCounts(StringBuilder sb)
    {
        foreach (var v in _totalCapacity)
        {
            sb.AppendLine("\t" + v.Key + " : " + v.Value);
        }
    }

    /// <summary>
    /// Names and DumpPoolCountsRaw values follow the same dictionary order, so their indices match
    /// as long as no type is added between the two calls.
    /// </summary>
    public string[] DumpPoolNames()
    {
        List<string> keys = new List<string>();
        foreach (var v in _totalCapacity)
        {
            keys.Add(v.Key.ToString());
        }
        return keys.ToArray();
    }

    public int[] DumpPoolCountsRaw()
    {
        List<int> counts = new List<int>();
        foreach (var v in _totalCapacity)
        {
            counts.Add(v.Value);
        }
        return counts.ToArray();
    }

    public void ReleaseAllOfType<T>()
    {
        // Drops the free instances but keeps the recorded capacity. For a type not yet pooled,
        // this first creates its initial batch and then discards it.
        GetTypePool(typeof (T)).Clear();
    }

    /// <summary>
    /// Linear scan of the free queue for T; true means the object is currently sitting in the pool
    /// rather than handed out.
    /// </summary>
    public bool IsPooled<T>(T obj)
    {
        var type = typeof(T);
        Queue<object> stack;
        if (!_classPool.TryGetValue(type, out stack))
        {
            Debug.LogFormat("type {0} is not pooled", type);
            return false;
        }

        foreach (var v in stack)
        {
            if (Object.Equals(v, obj))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Equality uses == on Type and hashing uses Type.GetHashCode.
    /// </summary>
    private class TypeComparer : IEqualityComparer<Type>
    {
        public bool Equals(Type x, Type y)
        {
            return x == y;
        }

        public int GetHashCode(Type obj)
        {
            return obj.GetHashCode();
        }
    }
}
