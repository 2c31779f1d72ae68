/*
 * Generic nested dictionary addressed by four keys. AddMapping builds the chain of inner
 * dictionaries on demand and stores a value at the end. Readers such as
 * ConstructionIdentifierMapping.Resolve walk the public Mapping tier by tier.
 */
using UnityEngine;
using System.Collections.Generic;

public class TieredDictionary<TKey1, TKey2, TKey3, TKey4, T5>
{
    public Dictionary<TKey1, Dictionary<TKey2, Dictionary<TKey3, Dictionary<TKey4, T5>>>> Mapping;

    public TieredDictionary()
    {
        Mapping = new Dictionary<TKey1, Dictionary<TKey2, Dictionary<TKey3, Dictionary<TKey4, T5>>>>();
    }

    /// <summary>
    /// Clearing the outer dictionary drops every tier beneath it in one step.
    /// </summary>
    public void Clear()
    {
        Mapping.Clear();
    }

    /// <summary>
    /// Missing tiers are created as needed: on an empty map, AddMapping(a, b, c, d, x) creates
    /// three inner dictionaries. A repeated key tuple overwrites the earlier value instead of
    /// throwing.
    /// </summary>
    public void AddMapping(TKey1 key1, TKey2 key2, TKey3 key3, TKey4 key4, T5 identifier)
    {
        Dictionary<TKey2, Dictionary<TKey3, Dictionary<TKey4, T5>>> key2Mapping;
        if (!Mapping.TryGetValue(key1, out key2Mapping))
        {
            key2Mapping = new Dictionary<TKey2, Dictionary<TKey3, Dictionary<TKey4, T5>>>();
            Mapping[key1] = key2Mapping;
        }

        Dictionary<TKey3, Dictionary<TKey4, T5>> key3Mapping;
        if (!key2Mapping.TryGetValue(key2, out key3Mapping))
        {
            key3Mapping = new Dictionary<TKey3, Dictionary<TKey4, T5>>();
            Mapping[key1][key2] = key3Mapping;
        }

        Dictionary<TKey4, T5> key4Mapping;
        if (!key3Mapping.TryGetValue(key3, out key4Mapping))
        {
            key4Mapping = new Dictionary<TKey4, T5>();
            Mapping[key1][key2][key3] = key4Mapping;
        }

        Mapping[key1][key2][key3][key4] = identifier;
    }
}
