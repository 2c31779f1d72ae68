using System;

/// <summary>
/// A rectangle of inventory cells: the top-left cell and the size in cells.
/// </summary>
[Serializable]
public struct CoordRect
{
	public Coord Position;
	public Coord Size;

	public CoordRect(Coord position, Coord size)
	{
		Position = position;
		Size = size;
	}

	/// <summary>
	/// True when the two rectangles share at least one cell.
	/// </summary>
	public bool Overlaps(CoordRect other)
	{
		return Position.X < other.Position.X + other.Size.X && other.Position.X < Position.X + Size.X
			&& Position.Y < other.Position.Y + other.Size.Y && other.Position.Y < Position.Y + Size.Y;
	}

	/// <summary>
	/// True when every cell of other lies inside this rectangle.
	/// </summary>
	public bool Contains(CoordRect other)
	{
		return other.Position.X >= Position.X && other.Position.Y >= Position.Y
			&& other.Position.X + other.Size.X <= Position.X + Size.X
			&& other.Position.Y + other.Size.Y <= Position.Y + Size.Y;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", Position, Size);
	}
}
