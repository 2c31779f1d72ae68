// Stand-in for Unity's asset loading (Resources, AssetBundle and its requests) and scenes (UnityEngine.SceneManagement): no assets are shipped, so every load answers "not found".
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return null; }
		public static T Load<T>(string path) where T : Object { return null; }
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		/// <summary>Every live object of the type, active or not (no unloaded assets exist here).</summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }
	}

	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) { return null; }
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(); }
		public T LoadAsset<T>(string name) where T : Object { return null; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }
		public string[] GetAllAssetNames() { return new string[0]; }
		public void Unload(bool unloadAllLoadedObjects) { Destroy(this); }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get { return null; } }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>The one scene holding every object made at run time.</summary>
	public struct Scene
	{

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (var t in Object.FindObjectsOfType<Transform>(true))
				if (t.parent == null) rootGameObjects.Add(t.gameObject);
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(); }
		/// <summary>No scene files exist: nothing loads and the operation is done at once.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName) { return new AsyncOperation(); }
	}
}
