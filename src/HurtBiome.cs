/*
 * Defines a biome asset as a list of polymorphic components that can be searched by type or by
 * interface, including through nested components that expose components of their own. Unity does
 * not serialize the component list. So each save writes every component to a JSON row together
 * with its type name, and each load rebuilds the list from those rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full= true)]
[ResolveProxyReferences]
[CreateAssetMenu(menuName = "Level/Biomes/New Biome")]
[HurtDBPublish]
public class HurtBiome : HurtDataBaseScriptableObject, ISerializationCallbackReceiver, IComponentizedObject<IHurtBiomeComponent>
{
	#region Components

	[NonSerialized, HideInInspector]
	public bool SceneGUIVisible = true;

	[NonSerialized, AllowDerived] 
	public List<IHurtBiomeComponent> Components = new List<IHurtBiomeComponent>();

	[HideInInspector]
	public List<DerivedComponentJsonDataRow> ComponentsJson = new List<DerivedComponentJsonDataRow>();

	/// <summary>
	/// Searches depth-first in list order: each component is tested itself, then searched inside if
	/// it is componentized, and the first match is returned, or default when there is none.
	/// </summary>
	public T GetComponent<T>(bool throwError = false) where T : IHurtBiomeComponent
	{
		for (int i = 0; i < Components.Count; i++)
		{
			var comp = Components[i];
			if (comp is T) return (T) comp;
			var componentized = comp as IComponentizedObject<IHurtBiomeComponent>;
			if (componentized != null)
			{
				var childComponent = componentized.GetComponent<T>();
				if (childComponent != null)
					return childComponent;
			}
		}

		return default(T);
	}

	/// <summary>
	/// Collects all matches depth-first into cache. A list is created only on the first match, so
	/// with no cache and no match the result is null. Example: a matching A followed by a nested
	/// reference whose biome holds a match C gives [A, C].
	/// </summary>
	public IList<T> GetComponents<T>(IList<T> cache = null) where T : IHurtBiomeComponent
	{
		for (int i = 0; i < Components.Count; i++)
		{
			var comp = Components[i];
			if (comp is T)
			{
				if (cache == null) cache = new List<T>();
				cache.Add((T) comp);
			}

			var componentized = comp as IComponentizedObject<IHurtBiomeComponent>;
			if (componentized != null)
			{
				cache = componentized.GetComponents(cache);
			}
		}
		return cache;
	}

	public T GetComponentByInterface<T>() where T : class
	{
		for (int i = 0; i < Components.Count; i++)
		{
			var comp = Components[i];
			if (comp is T) return comp as T;
			var componentized = comp as IComponentizedObject<IHurtBiomeComponent>;
			if (componentized != null)
			{
				var childComponent = componentized.GetComponentByInterface<T>();
				if (childComponent != null)
					return childComponent;
			}
		}

		return null;
	}

	public IList<T> GetComponentsByInterface<T>(IList<T> cache = null) where T : class
	{
		for (int i = 0; i < Components.Count; i++)
		{
			var comp = Components[i];
			if (comp is T)
			{
				if (cache == null) cache = new List<T>();
				cache.Add(comp as T);
			}

			var componentized = comp as IComponentizedObject<IHurtBiomeComponent>;
			if (componentized != null)
			{
				cache = componentized.GetComponentsByInterface(cache);
			}
		}
		return cache;
	}

	#endregion

	public void OnBeforeSerialize()
	{
		var set = new HashSet<Type>();
		ComponentsJson.Clear();
		for (int i = 0; i < Components.Count; i++)
		{
			var component = Components[i];
			// Null components get no row, so they are gone after the next load.
			if (component == null)
				continue;
			var type = component.GetType();
			var attrs = type.GetCustomAttributes(typeof(UniqueBiomeComponentAttribute), true);
			// Only types marked UniqueBiomeComponent are checked for repeats. A repeat is removed
			// from Components and the index is stepped back so the next item is not skipped.
			if (attrs.Length > 0 && set.Contains(type))
			{
				Components.RemoveAt(i);
				--i;
				Debug.LogError($"Multiple components of type {type} found in HurtBiome {name} - this is not allowed!");
			}
			else
			{
				set.Add(type);
				var json = new DerivedComponentJsonDataRow
				{
					AssemblyQualifiedName = type.AssemblyQualifiedName
				};
				json.JsonText = JSONSerializer.Serialize(type, component, false, json.SerializedObjects);
				ComponentsJson.Add(json);
			}
		}
	}

	public void OnAfterDeserialize()
	{
		// With no rows, the list stays empty.
		Components.Clear();
		if (ComponentsJson == null)
			return;
		for (int i = 0; i < ComponentsJson.Count; i++)
		{
			var componentJsonDataRow = ComponentsJson[i];
			var component = (IHurtBiomeComponent) JSONSerializer.Deserialize(Type.GetType(componentJsonDataRow.AssemblyQualifiedName), componentJsonDataRow.JsonText, componentJsonDataRow.SerializedObjects);
			Components.Add(component);
		}
	}
}
