using System;
using UnityEngine;

/// <summary>
/// An integer 2-D grid coordinate or size, for inventory slots and item icons.
/// </summary>
[Serializable]
[SDKScript]
public struct Coord : IEquatable<Coord>
{
	[SerializeField]
	private int _x;

	[SerializeField]
	private int _y;

	public static readonly Coord Zero = new Coord(0, 0);
	public static readonly Coord One = new Coord(1, 1);

	public Coord(int x, int y)
	{
		_x = x;
		_y = y;
	}

	public int X
	{
		get { return _x; }
		set { _x = value; }
	}

	public int Y
	{
		get { return _y; }
		set { _y = value; }
	}

	/// <summary>
	/// The same ratio in lowest terms, e.g. 256x128 gives 2x1; used as an aspect key.
	/// </summary>
	public Coord Reduce()
	{
		int a = Math.Abs(_x);
		int b = Math.Abs(_y);
		while (b != 0)
		{
			int t = a % b;
			a = b;
			b = t;
		}
		if (a <= 1)
		{
			return this;
		}
		return new Coord(_x / a, _y / a);
	}

	public static implicit operator Vector2(Coord c)
	{
		return new Vector2(c._x, c._y);
	}

	public static Coord operator +(Coord a, Coord b)
	{
		return new Coord(a._x + b._x, a._y + b._y);
	}

	public static Coord operator -(Coord a, Coord b)
	{
		return new Coord(a._x - b._x, a._y - b._y);
	}

	public static bool operator ==(Coord a, Coord b)
	{
		return a._x == b._x && a._y == b._y;
	}

	public static bool operator !=(Coord a, Coord b)
	{
		return !(a == b);
	}

	/// <summary>
	/// As sizes: a exceeds b in at least one dimension (a 2x1 icon is bigger than one cell).
	/// </summary>
	public static bool operator >(Coord a, Coord b)
	{
		return a._x > b._x || a._y > b._y;
	}

	public static bool operator <(Coord a, Coord b)
	{
		return a._x < b._x || a._y < b._y;
	}

	public bool Equals(Coord other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is Coord && this == (Coord)obj;
	}

	public override int GetHashCode()
	{
		return (_x * 397) ^ _y;
	}

	public override string ToString()
	{
		return string.Format("({0}, {1})", _x, _y);
	}
}
