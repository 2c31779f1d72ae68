using System.Collections.Generic;

/// <summary>
/// Arrays are pooled by exact length, so a request for length 10 never gets a length-16 array.
/// </summary>
public class ArrayPool<T>
{
	private Dictionary<int, Stack<T[]>> _pool = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Stack<T[]>>();

	//pool in the form capacity,pool count
	public ArrayPool(Dictionary<int,int> capacityAndPoolCount)
	{
		foreach (var pair in capacityAndPoolCount)
		{
			_pool.Add(pair.Key,new Stack<T[]>(pair.Value));
			for (int i = 0; i < pair.Value; i++)
			{
				_pool[pair.Key].Push(new T[pair.Key]);
			}
		}
	}

	public T[] GetInstance(int size)
	{
		// Sizes zero or below return null, not an empty array.
		if (size <= 0)
		{
			return null;
		}

		Stack<T[]> stack;
		if (_pool.TryGetValue(size, out stack))
		{
			if (stack.Count > 0)
			{
				return stack.Pop();
			}

			return new T[size];
		}

		//If we don't have an existing pool, create one
		_pool.Add(size,new Stack<T[]>());
		return new T[size];
	}

	/// <summary>
	/// Return an instance to the pool.
	/// It is your responsibility to ensure no more references
	/// to this instance are held while this is in use or at all,
	/// otherwise you may find it being unexpectedly state-modified.
	/// </summary>
	public void ReturnInstance(T[] instance)
	{
		Stack<T[]> stack;
		// Contents are not cleared, so the next GetInstance sees the old values.
		if (!_pool.TryGetValue(instance.Length, out stack))
		{
			_pool.Add(instance.Length, new Stack<T[]>());
		}

		_pool[instance.Length].Push(instance);
	}
}
