/// <summary>
/// Tuple
/// </summary>
/// <typeparam name="T1">Tuple generator 1.</typeparam>
/// <typeparam name="T2">Tuple generator 2.</typeparam>
[System.Serializable]
[SDKScript( Full = true )]
public class Tuple<T1, T2>
{
	/// <summary>
	/// The first object.
	/// </summary>
	public T1 First;

	/// <summary>
	/// The second object.
	/// </summary>
	public T2 Second;

	/// <summary>
	/// Initializes a new instance of the <see cref="Tuple{T1,T2}"/> class.
	/// </summary>
	public Tuple()
	{
		// Fields start as null or zero. There is no Equals override, so two tuples with equal
		// fields still compare unequal.
		First = default(T1);
		Second = default(T2);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Tuple{T1,T2}"/> class.
	/// </summary>
	/// <param name="first">First.</param>
	/// <param name="second">Second.</param>
	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}
}
