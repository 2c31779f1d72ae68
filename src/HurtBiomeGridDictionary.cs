/*
 * Swaps each biome key for the one RuntimeHurtDB resolves and drops null keys; two keys that
 * resolve to the same biome make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

[Serializable]
public class HurtBiomeGridDictionary : CompositionDictionary<HurtBiome, HurtBiomeGridMapping>, IProxyResolutionCallback
{
	public void ResolveProxyReferences()
	{
		var dictionary = new Dictionary<HurtBiome, HurtBiomeGridMapping>();
		foreach (var keyValuePair in WorkingDictionary)
		{
			if (keyValuePair.Key != null)
				dictionary.Add((HurtBiome) Singleton<RuntimeHurtDB>.Instance.ResolveProxy(keyValuePair.Key), keyValuePair.Value);
		}
		WorkingDictionary = dictionary;
	}
}
