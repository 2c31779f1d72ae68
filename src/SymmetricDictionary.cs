using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 2-key interdependent dictionary, removing one of the keys, removes both
/// </summary>
/// <typeparam name="TK"></typeparam>
/// <typeparam name="T"></typeparam>
[SDKScript(Full = true)]
public class SymmetricDictionary<TK, T>
{
	/// <summary>
	/// The first dictionary referencing value by key
	/// </summary>
	readonly Dictionary<TK, T> _firstDictionary;

	/// <summary>
	/// The second dictionary referencing key by value
	/// </summary>
	readonly Dictionary<T, TK> _secondDictionary;

	/// <summary>
	/// Initializes a new instance of the <see cref="SymmetricDictionary{TK,T}"/> class.
	/// </summary>
	public SymmetricDictionary()
	{
		// Both maps must hold the same pairs in reverse. Add, Remove, Clear and both indexer
		// setters write to both sides.
		_firstDictionary = new Dictionary<TK, T>();
		_secondDictionary = new Dictionary<T, TK>();
	}

	/// <summary>
	/// Gets or sets the key
	/// </summary>
	/// <value>The key</value>
	public TK this[T key]
	{
		get
		{
			// Throws KeyNotFoundException when the key is absent. If TK and T are the same type,
			// the paired overloads here and below become ambiguous and calls will not compile.
			return _secondDictionary[key];
		}
		set
		{
			// Writes both directions so lookups work from either side.
			TK oldKey;
			if (_secondDictionary.TryGetValue(key, out oldKey))
				_firstDictionary.Remove(oldKey);
			_secondDictionary[key] = value;
			_firstDictionary[value] = key;
		}
	}

	/// <summary>
	/// Gets or sets the value
	/// </summary>
	/// <value>The value</value>
	public T this[TK key]
	{
		get
		{
			return _firstDictionary[key];
		}
		set
		{
			T oldValue;
			if (_firstDictionary.TryGetValue(key, out oldValue))
				_secondDictionary.Remove(oldValue);
			_firstDictionary[key] = value;
			_secondDictionary[value] = key;
		}
	}

	/// <summary>
	/// Gets the count
	/// </summary>
	/// <value>The count</value>
	public int Count
	{
		get
		{
			// Taken from the first map; it equals the second map's count while the two stay
			// paired.
			return _firstDictionary.Count;
		}
	}

	/// <summary>
	/// Gets the first dictionary in a list
	/// </summary>
	/// <value>The first dictionary to list.</value>
	public List<T> FirstToList()
	{
		return _firstDictionary.Values.ToList();
	}

	/// <summary>
	/// Gets the second dictionary in a list
	/// </summary>
	/// <value>The second dictionary to list.</value>
	public List<TK> SecondToList()
	{
		// Both lists come from the first map, so index n of FirstToList and SecondToList belong to
		// the same pair.
		return _firstDictionary.Keys.ToList();
	}

	/// <summary>
	/// Adds the specified value
	/// </summary>
	/// <param name="first">The first key</param>
	/// <param name="second">The second value</param>
	public void Add(TK first, T second)
	{
		// Throws ArgumentException if the value is already a key in either map.
		_firstDictionary.Add(first, second);
		_secondDictionary.Add(second, first);
	}

	/// <summary>
	/// Removes the specified value
	/// </summary>
	/// <param name="value">The value.</param>
	public void Remove(TK value)
	{
		// The indexer throws when the key is absent, so Remove requires a present key. The partner
		// is read first so that both maps can drop the pair.
		var key = _firstDictionary[value];
		_firstDictionary.Remove(value);
		_secondDictionary.Remove(key);
	}

	/// <summary>
	/// Removes the specified value
	/// </summary>
	/// <param name="value">The value.</param>
	public void Remove(T value)
	{
		// Same as the other Remove, looked up from the second map.
		var key = _secondDictionary[value];
		_secondDictionary.Remove(value);
		_firstDictionary.Remove(key);
	}

	/// <summary>
	/// Determines whether the dictionary contains the specified value
	/// </summary>
	/// <returns><c>true</c> if the specified value contains; otherwise, <c>false</c>.</returns>
	/// <param name="value">The value.</param>
	public bool Contains(TK value)
	{
		return _firstDictionary.ContainsKey(value);
	}

	/// <summary>
	/// Determines whether the dictionary contains the specified value
	/// </summary>
	/// <returns><c>true</c> if the specified value contains; otherwise, <c>false</c>.</returns>
	/// <param name="value">The value.</param>
	public bool Contains(T value)
	{
		return _secondDictionary.ContainsKey(value);
	}

	/// <summary>
	/// Clears the dictionary
	/// </summary>
	public void Clear()
	{
		_firstDictionary.Clear();
		_secondDictionary.Clear();
	}

	/// <summary>
	/// Tries to get the value
	/// </summary>
	/// <returns><c>true</c>, if get value was tryed, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public bool TryGetValue(T key, out TK value)
	{
		// Returns false and a default out value when absent, instead of throwing.
		return _secondDictionary.TryGetValue(key, out value);
	}

	/// <summary>
	/// Tries to get the value
	/// </summary>
	/// <returns><c>true</c>, if get value was tryed, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public bool TryGetValue(TK key, out T value)
	{
		return _firstDictionary.TryGetValue(key, out value);
	}

	/// <summary>
	/// Gets the first enumerator
	/// </summary>
	/// <returns>The first enumerator.</returns>
	public Dictionary<TK, T>.Enumerator GetFirstEnumerator()
	{
		// These are struct enumerators over the live map; changing the dictionary while
		// enumerating throws InvalidOperationException.
		return _firstDictionary.GetEnumerator();
	}

	/// <summary>
	/// Gets the second enumerator
	/// </summary>
	/// <returns>The second enumerator.</returns>
	public Dictionary<T, TK>.Enumerator GetSecondEnumerator()
	{
		return _secondDictionary.GetEnumerator();
	}
}
