using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for arrays, lists and other collections, and the auth-ticket hash of a byte array.
/// </summary>
public static class ArrayExtensions
{
	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	public static bool IsNullOrEmpty<T>(this List<T> list)
	{
		return list == null || list.Count == 0;
	}

	public static bool IsNullOrEmpty<T>(this T[] array)
	{
		return array == null || array.Length == 0;
	}

	/// <summary>
	/// A random element (engine random), or the default value for an empty list.
	/// </summary>
	public static T Random<T>(this IList<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static T Random<T>(this List<T> list)
	{
		return Random((IList<T>)list);
	}

	public static T Random<T>(this T[] array)
	{
		return Random((IList<T>)array);
	}

	/// <summary>
	/// The elements in an order shuffled by the seed; the same seed gives the same order.
	/// The source is not changed.
	/// </summary>
	public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source, int seed)
	{
		List<T> shuffled = new List<T>(source);
		Shuffle(shuffled, new System.Random(seed));
		return shuffled;
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates, engine random).
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	private static void Shuffle<T>(IList<T> list, System.Random random)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// A hash of the elements that does not depend on their order.
	/// </summary>
	public static int GetOrderIndependentHashCode<T>(this IEnumerable<T> source)
	{
		int hash = 0;
		foreach (T element in source)
		{
			hash = unchecked(hash + (element == null ? 0 : EqualityComparer<T>.Default.GetHashCode(element)));
		}
		return hash;
	}

	public static bool ContainsEquals<T>(this LinkedList<T> list, T value)
	{
		for (LinkedListNode<T> node = list.First; node != null; node = node.Next)
		{
			if (Equals(node.Value, value))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the first element equal to value; false when there is none.
	/// </summary>
	public static bool RemoveByEquals<T>(this LinkedList<T> list, T value)
	{
		for (LinkedListNode<T> node = list.First; node != null; node = node.Next)
		{
			if (Equals(node.Value, value))
			{
				list.Remove(node);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A hash of the content (FNV-1a), so equal buffers give equal keys; null gives 0.
	/// </summary>
	public static int ComputeHash(this byte[] data)
	{
		if (data == null)
		{
			return 0;
		}
		unchecked
		{
			uint hash = 2166136261;
			for (int i = 0; i < data.Length; i++)
			{
				hash = (hash ^ data[i]) * 16777619;
			}
			return (int)hash;
		}
	}

	/// <summary>
	/// True when the lists share at least one element.
	/// </summary>
	public static bool Overlaps<T>(this List<T> list, List<T> other)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (other.Contains(list[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A random key (engine random), or the default value for an empty dictionary.
	/// </summary>
	public static TKey RandomKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
	{
		if (dictionary.Count == 0)
		{
			return default(TKey);
		}
		int index = UnityEngine.Random.Range(0, dictionary.Count);
		foreach (TKey key in dictionary.Keys)
		{
			if (index-- == 0)
			{
				return key;
			}
		}
		return default(TKey);
	}

	/// <summary>
	/// Lets an enumerator (e.g. the one RefTrackedBehavior.GetEnumerator returns) be used in foreach.
	/// </summary>
	public static IEnumerator<T> GetEnumerator<T>(this IEnumerator<T> enumerator)
	{
		return enumerator;
	}

	/// <summary>
	/// Binary search over a ring buffer ordered oldest to newest, with the newest element at head.
	/// lower is the index of the last element below value and upper of the first above it (-1 when
	/// there is none); when an equal element is found both point at it and the answer is true.
	/// </summary>
	public static bool BinarySearchCircular<T>(this T[] array, T value, int head, out int lower, out int upper) where T : IComparable<T>
	{
		lower = -1;
		upper = -1;
		int n = array.Length;
		int lo = 0;
		int hi = n - 1;
		while (lo <= hi)
		{
			int mid = (lo + hi) / 2;
			int index = (head + 1 + mid) % n;
			int cmp = array[index].CompareTo(value);
			if (cmp == 0)
			{
				lower = index;
				upper = index;
				return true;
			}
			if (cmp < 0)
			{
				lower = index;
				lo = mid + 1;
			}
			else
			{
				upper = index;
				hi = mid - 1;
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the first count elements to value.
	/// </summary>
	public static void Fill<T>(this T[] array, T value, int count)
	{
		for (int i = 0; i < count; i++)
		{
			array[i] = value;
		}
	}
}
