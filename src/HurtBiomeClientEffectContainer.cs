/*
 * Biome component that lists client effect prefabs. After proxy resolution, it replaces them with
 * the IHurtBiomeClientEffect components found in each prefab's children.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full= true)]
[UniqueBiomeComponent]
public class HurtBiomeClientEffectContainer : IHurtBiomeComponent, IPostProxyResolutionCallback
{
	[ForceObjectField]
	public List<GameObject> EffectPrefabs = new List<GameObject>();

	[NonSerialized, HideInInspector]
	public List<IHurtBiomeClientEffect> Effects = new List<IHurtBiomeClientEffect>();

	public void OnPostProxyResolution()
	{
		Effects = new List<IHurtBiomeClientEffect>();
		for (int i = 0; i < EffectPrefabs.Count; i++)
		{
			var prefab = EffectPrefabs[i];
			var comps = prefab.GetComponentsByInterfaceInChildren<IHurtBiomeClientEffect>(false);
			if (!comps.IsNullOrEmpty())
			{
				for (int j = 0; j < comps.Length; j++)
				{
					var inst = comps[j];
					Effects.Add(inst);
				}
			}
			else
			{
				// A prefab with no such component adds nothing to Effects.
				Debug.LogError("Failed to find any IHurtBiomeClientEffects on prefab " + EffectPrefabs[i]);
			}
		}
		// The prefabs are cleared afterwards, so a second resolution leaves Effects empty.
		EffectPrefabs.Clear();
	}
}
