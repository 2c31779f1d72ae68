using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Component lookup by type or interface over a GameObject, its ancestors or its children,
/// recursive add/remove/send helpers, and the stripping of render-only and marked components
/// from prefabs and level objects on a server or client.
/// </summary>
public static class GameObjectExtensions
{
	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		if (component == null)
		{
			component = go.AddComponent<T>();
		}
		return component;
	}

	public static Component GetOrAddComponent(this GameObject go, Type type)
	{
		Component component = go.GetComponent(type);
		if (component == null)
		{
			component = go.AddComponent(type);
		}
		return component;
	}

	#region By interface

	/// <summary>
	/// The first component on the object that is a T (T may be an interface).
	/// </summary>
	public static T GetComponentByInterface<T>(this GameObject go)
	{
		return FirstOf<T>(go.GetComponents<Component>());
	}

	public static T GetComponentByInterface<T>(this Component component)
	{
		return component.gameObject.GetComponentByInterface<T>();
	}

	public static T[] GetComponentsByInterface<T>(this GameObject go)
	{
		return AllOf<T>(go.GetComponents<Component>()).ToArray();
	}

	/// <summary>
	/// The components on this behaviour's object that are T, as components.
	/// </summary>
	public static Component[] GetComponentsByInterface<T>(this Component component)
	{
		List<Component> result = new List<Component>();
		foreach (Component c in component.GetComponents<Component>())
		{
			if (c is T)
			{
				result.Add(c);
			}
		}
		return result.ToArray();
	}

	public static T GetComponentByInterfaceInChildren<T>(this GameObject go)
	{
		return FirstOf<T>(go.GetComponentsInChildren<Component>(false));
	}

	public static T[] GetComponentsByInterfaceInChildren<T>(this GameObject go, bool includeInactive = false)
	{
		return AllOf<T>(go.GetComponentsInChildren<Component>(includeInactive)).ToArray();
	}

	/// <summary>
	/// The first T on the transform or the nearest ancestor that has one.
	/// </summary>
	public static T GetComponentByInterfaceInAncestors<T>(this Transform transform)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			T found = FirstOf<T>(t.GetComponents<Component>());
			if (found != null)
			{
				return found;
			}
		}
		return default(T);
	}

	public static T[] GetComponentsByInterfaceInAncestors<T>(this Transform transform, bool includeInactive = false)
	{
		List<T> result = new List<T>();
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (includeInactive || t.gameObject.activeInHierarchy)
			{
				result.AddRange(AllOf<T>(t.GetComponents<Component>()));
			}
		}
		return result.ToArray();
	}

	#endregion

	public static T GetComponentInAncestors<T>(this Transform transform) where T : Component
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Like GetComponentInChildren, but also searches inactive objects.
	/// </summary>
	public static T GetComponentInChildrenDisabled<T>(this Transform transform) where T : Component
	{
		T[] found = transform.GetComponentsInChildren<T>(true);
		return found.Length > 0 ? found[0] : null;
	}

	public static void TryDestroyComponent<T>(this GameObject go, bool immediate = true) where T : Component
	{
		T component = go.GetComponent<T>();
		if (component != null)
		{
			DestroyObject(component, immediate);
		}
	}

	/// <summary>
	/// Adds T to the object and every descendant that passes the test.
	/// </summary>
	public static void AddComponentRecursive<T>(this GameObject go, Func<GameObject, bool> test) where T : Component
	{
		if (test == null || test(go))
		{
			go.AddComponent<T>();
		}
		Transform transform = go.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.AddComponentRecursive<T>(test);
		}
	}

	public static void RemoveComponentRecursive<T>(this GameObject go) where T : Component
	{
		foreach (T component in go.GetComponentsInChildren<T>(true))
		{
			Object.Destroy(component);
		}
	}

	/// <summary>
	/// Sends the message to every descendant, not to the object itself.
	/// </summary>
	public static void SendMessageToAllChildren(this GameObject go, string methodName, SendMessageOptions options)
	{
		Transform transform = go.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.SendMessage(methodName, options);
			child.SendMessageToAllChildren(methodName, options);
		}
	}

	#region Stripping

	/// <summary>
	/// A headless server renders nothing, so a prefab loses its renderers, meshes, particles,
	/// lights and audio, and the components marked [StripComponentOnServer] (with their object when
	/// DeleteGameObject is set); its colliders too when they play no part on the server. Prefabs
	/// are assets, so they are destroyed at once.
	/// </summary>
	public static void StripPrefabForServer(this GameObject go, bool stripColliders = false)
	{
		StripRenderOnly(go, true);
		if (stripColliders)
		{
			foreach (Collider c in go.GetComponentsInChildren<Collider>(true))
			{
				DestroyObject(c, true);
			}
		}
		StripMarked<StripComponentOnServerAttribute>(go, true, a => a.DeleteGameObject);
	}

	/// <summary>
	/// The server's level strip: render-only parts, then the marked components and objects.
	/// </summary>
	public static void StripLevelObjectForServer(this GameObject go)
	{
		StripRenderOnly(go, false);
		StripMarked<StripComponentOnServerAttribute>(go, false, a => a.DeleteGameObject);
	}

	/// <summary>
	/// The client's level strip: the components marked [StripComponentOnClient], with their object
	/// when DeleteGameObject is set.
	/// </summary>
	public static void StripLevelObjectForClient(this GameObject go)
	{
		StripMarked<StripComponentOnClientAttribute>(go, false, a => a.DeleteGameObject);
	}

	private static void StripRenderOnly(GameObject go, bool immediate)
	{
		// Particle systems go before renderers, since each one owns its renderer.
		foreach (ParticleSystem c in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			DestroyObject(c, immediate);
		}
		foreach (Renderer c in go.GetComponentsInChildren<Renderer>(true))
		{
			DestroyObject(c, immediate);
		}
		foreach (MeshFilter c in go.GetComponentsInChildren<MeshFilter>(true))
		{
			DestroyObject(c, immediate);
		}
		foreach (Light c in go.GetComponentsInChildren<Light>(true))
		{
			DestroyObject(c, immediate);
		}
		foreach (AudioSource c in go.GetComponentsInChildren<AudioSource>(true))
		{
			DestroyObject(c, immediate);
		}
	}

	private static void StripMarked<TAttr>(GameObject go, bool immediate, Func<TAttr, bool> deletesGameObject) where TAttr : Attribute
	{
		foreach (Component c in go.GetComponentsInChildren<Component>(true))
		{
			if (c == null)
			{
				continue;
			}
			TAttr attribute = (TAttr)Attribute.GetCustomAttribute(c.GetType(), typeof(TAttr), true);
			if (attribute == null)
			{
				continue;
			}
			if (deletesGameObject(attribute))
			{
				DestroyObject(c.gameObject, immediate);
			}
			else
			{
				DestroyObject(c, immediate);
			}
		}
	}

	#endregion

	private static void DestroyObject(Object obj, bool immediate)
	{
		if (immediate)
		{
			Object.DestroyImmediate(obj, true);
		}
		else
		{
			Object.Destroy(obj);
		}
	}

	private static T FirstOf<T>(Component[] components)
	{
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] is T match)
			{
				return match;
			}
		}
		return default(T);
	}

	private static List<T> AllOf<T>(Component[] components)
	{
		List<T> result = new List<T>();
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] is T match)
			{
				result.Add(match);
			}
		}
		return result;
	}
}
