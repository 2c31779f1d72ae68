/*
 * Keeps a bounded key-value map that evicts the least recently used key once Count exceeds
 * Capacity. Values live in _lookup, while _keyQueue orders the same keys from the most recent at
 * the front to the least recent at the back. AddOrSet, TryGetValue and KeepAlive move a key to the
 * front, and eviction takes keys from the back. Every removal, whether by eviction, Remove or
 * Clear, reports the key and value to the optional delegate given at construction.
 */
using System.Collections;
using System.Collections.Generic;

public class LimitedDictionary<TK, TV>
{
    /// <summary>
    /// Receives each entry that leaves the map. Remove calls it after the entry is gone from both
    /// collections, and Clear calls it before anything is cleared.
    /// </summary>
    public delegate void RemoveItemDelegate(TK key, TV value);

    private RemoveItemDelegate _removeItemDelegate;

    public LimitedDictionary(int capacity, RemoveItemDelegate removeDelegate = null)
    {
        _removeItemDelegate = removeDelegate;
        Capacity = capacity;
    }
    
    public int Capacity { get; private set; }

    Dictionary<TK, TV> _lookup = new Dictionary<TK, TV>();
    /// <summary>
    /// The front is the most recently used key and the back is the next one to evict. It must hold
    /// exactly the keys of _lookup.
    /// </summary>
    LinkedList<TK> _keyQueue = new LinkedList<TK>();

    public IEnumerator<KeyValuePair<TK, TV>> GetEnumerator()
    {
        return _lookup.GetEnumerator();
    }

    public void Clear()
    {
        if (_removeItemDelegate != null)
        {
            var entries = GetEnumerator();
            while (entries.MoveNext())
            {
                _removeItemDelegate(entries.Current.Key, entries.Current.Value);
            }
        }
        
        _lookup.Clear();
        _keyQueue.Clear();
    }

    public int Count
    {
        get { return _lookup.Count; }
    }
    
    /// <summary>
    /// Only checks that both collections hold the same number of keys and throws otherwise; it does
    /// not compare the keys themselves.
    /// </summary>
    private void VerifyIntegrity()
    {
        if (_lookup.Count != _keyQueue.Count)
        {
            throw new System.Exception("Mismatching counts!");
        }
    }

    public bool AddOrSet(TK key, TV value)
    {
        VerifyIntegrity();

        if(_lookup.ContainsKey(key) && _keyQueue.ContainsEquals(key))
        {
            _lookup[key] = value;
            _keyQueue.Remove(key);
            _keyQueue.AddFirst(key);
            
            VerifyIntegrity();
            
            return true;
        }
        else
        {
            _lookup.Add(key, value);
            _keyQueue.AddFirst(key);

            VerifyIntegrity();

            // Example with Capacity 2: adding A then B gives the queue B,A, and adding C gives
            // C,B,A, so A is removed. With Capacity 0 the new key is evicted at once, which fires
            // the delegate, and true is still returned.
            while(_lookup.Count > Capacity)
            {
                // Returns false only if the oldest key could not be removed, which leaves the map
                // over capacity.
                if(!Remove(_keyQueue.Last.Value))
                {
                    return false;
                }
            }

            VerifyIntegrity();

            return true;
        }

    }
	
    public bool Remove(TK key)
    {
        if(!_lookup.ContainsKey(key))
        {
            return false;
        }

        VerifyIntegrity();

        // Read before removal so the delegate still receives the value.
        TV item = _lookup[key];

        if(_keyQueue.RemoveByEquals(key) && _lookup.Remove(key))
        {
            if (_removeItemDelegate != null)
            {
                _removeItemDelegate(key, item);
            }

            VerifyIntegrity();

            return true;
        }

        VerifyIntegrity();

        return false;
    }

    public bool TryGetValue(TK key, out TV value)
    {
        // A hit counts as a use and moves the key to the front.
        bool contains = _lookup.TryGetValue(key, out value) && _keyQueue.ContainsEquals(key);

        if(contains)
        {
            _keyQueue.RemoveByEquals(key);
            _keyQueue.AddFirst(key);
        }

        VerifyIntegrity();

        return contains;
    }

    public bool KeepAlive(TK key)
    {
        if(_lookup.ContainsKey(key) && _keyQueue.ContainsEquals(key))
        {
            _keyQueue.RemoveByEquals(key);
            _keyQueue.AddFirst(key);
            VerifyIntegrity();
            return true;
        }

        VerifyIntegrity();

        return false;
    }
    
    /// <summary>
    /// Counts from the front, so 0 is the most recently used key: after adding A, B and C,
    /// GetIndex(A) is 2. Returns -1 when the key is absent, and the scan is linear.
    /// </summary>
    public int GetIndex(TK key)
    {
        int index = 0;
        foreach(var k in _keyQueue)
        {
            if(k.Equals(key))
            {
                return index;
            }
            index++;
        }

        return -1;
    }
	
    /// <summary>
    /// The stored key instance that equals key, or the default when there is none.
    /// </summary>
    public TK GetKey(TK key)
    {
        foreach(var k in _keyQueue)
        {
            if(k.Equals(key))
            {
                return k;
            }
        }

        return default(TK);
    }

    public bool Contains(TV value)
    {
        return _lookup.ContainsValue(value);
    }

    /// <summary>
    /// Lookups here do not change the key's recency.
    /// </summary>
    public bool Contains(TK key)
    {
        return _lookup.ContainsKey(key);
    }

    /// <summary>
    /// Matches by reference identity, so an equal key that is a different instance is not found.
    /// The scan is linear.
    /// </summary>
    public bool ContainsRef(TK key)
    {
        foreach (var p in _lookup)
        {
            if(ReferenceEquals(p.Key, key))
            {
                return true;
            }
        }
        return false;
    }
}
