using UnityEngine;
using Object = UnityEngine.Object;

public static class ObjectExtensions
{
	/// <summary>
	/// Destroys the object now if it is still alive; null or already destroyed does nothing.
	/// </summary>
	public static void TryDestroyImmediate(this Object obj)
	{
		if (obj != null)
		{
			Object.DestroyImmediate(obj);
		}
	}

	/// <summary>
	/// True for null and for engine objects that were destroyed (which compare equal to null),
	/// also when seen through an interface.
	/// </summary>
	public static bool IsNullOrDestroyed(this object obj)
	{
		if (obj == null)
		{
			return true;
		}
		Object unityObject = obj as Object;
		return !ReferenceEquals(unityObject, null) && unityObject == null;
	}

	/// <summary>
	/// "Null" or "Not Null" for log lines, with destroyed engine objects counting as null.
	/// </summary>
	public static string GetIsNullString(this object obj)
	{
		return obj.IsNullOrDestroyed() ? "Null" : "Not Null";
	}
}
