/*
 * Integer cell coordinates for grid lookups: GridPos maps a world position's X and Z onto a 2D
 * cell, and GridPos3 maps X, Y and Z onto a 3D cell. Both compare and hash by value so they work
 * as dictionary keys.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
public struct GridPos
{
	public int X;
	public int Y;
	
	
	public GridPos(int x , int y)
	{
		X = x;
		Y = y;
	}

	/// <summary>
	/// World Z becomes the cell's Y, and the offset is read from its x and z. Flooring rounds
	/// negatives down, so x = -10 with no offset and cellSize 50 gives -1, not 0.
	/// </summary>
	public GridPos(Vector3 worldPosition, Vector3 gridOffset, float cellSize)
	{
		Vector2 v = new Vector2(worldPosition.x, worldPosition.z);
		float tempX = (v.x - gridOffset.x) / cellSize;
		X = Mathf.FloorToInt(tempX);

		float tempY = (v.y - gridOffset.z) / cellSize;
		Y = Mathf.FloorToInt(tempY);
	}

	public override bool Equals (System.Object obj)
	{
		if (!(obj is GridPos))
		{
			return false;
		}

		GridPos rhs = (GridPos) obj;
		return (X == rhs.X && Y == rhs.Y);
	}
	
	public override int GetHashCode ()
	{
		unchecked
		{
			// For (1, 2): 23*37 + 1 = 852, then 852*37 + 2 = 31526; unchecked keeps overflow on
			// large coordinates from throwing.
			int hash = 23;

			hash = hash*37 + X;
			hash = hash*37 + Y;

			return hash;
		}
	}

	public override string ToString()
	{
		return String.Format("({0},{1})", X, Y);
	}

	public Vector3 ToVector3()
	{
		// Returns cell indices, not a world position, with the cell Y placed in z.
		return new Vector3(X, 0, Y);
	}

	/// <summary>
	/// Squared distance in cells, e.g. (0,0) to (3,2) gives 13; RangeCull compares it with a
	/// squared cell radius.
	/// </summary>
	public static float RealDistanceSqrd(GridPos gridPos, GridPos pos)
	{
		return Mathf.Abs((gridPos.X - pos.X) * (gridPos.X - pos.X) + (gridPos.Y - pos.Y) * (gridPos.Y - pos.Y));
	}

	public bool Equals (GridPos x, GridPos y)
	{
		return (x.X == y.X && x.Y == y.Y);
	}
	
	public int GetHashCode (GridPos obj)
	{
		return obj.GetHashCode();
	}
}

public struct GridPos3
{
	public readonly int X;
	public readonly int Y;
	public readonly int Z;
	
	public GridPos3(int x, int y, int z)
	{
		X = x;
		Y = y;
		Z = z;
	}

	public GridPos3(Vector3 worldPosition, float cellSize)
	{
		float tempX = worldPosition.x / cellSize;
		X = Mathf.FloorToInt(tempX);

		float tempY = worldPosition.y / cellSize;
		Y = Mathf.FloorToInt(tempY);

		float tempZ = worldPosition.z / cellSize;
		Z = Mathf.FloorToInt(tempZ);
	}

	/// <summary>
	/// Each axis index is scaled before flooring: x = 75, cellSize 50 and scale 2 give floor(3) =
	/// 3.
	/// </summary>
	public GridPos3(Vector3 worldPosition, float cellSize, Vector3 gridScale)
	{
		float tempX = worldPosition.x / cellSize;
		X = Mathf.FloorToInt(tempX * gridScale.x);

		float tempY = worldPosition.y / cellSize;
		Y = Mathf.FloorToInt(tempY * gridScale.y);

		float tempZ = worldPosition.z / cellSize;
		Z = Mathf.FloorToInt(tempZ * gridScale.z);
	}

	public override bool Equals (System.Object obj)
	{
		if (!(obj is GridPos3))
		{
			return false;
		}

		GridPos3 rhs = (GridPos3) obj;
		return (X == rhs.X && Y == rhs.Y && Z == rhs.Z);
	}
	
	public override int GetHashCode ()
	{
		unchecked
		{
			int hash = 23;

			hash = hash*37 + X;
			hash = hash*37 + Y;
			hash = hash*37 + Z;

			return hash;
		}
	}

	public override string ToString()
	{
		return String.Format("({0},{1},{2})", X, Y, Z);
	}

	public Vector3 ToVector3()
	{
		return new Vector3(X, Y, Z);
	}

	public bool Equals (GridPos3 x, GridPos3 y)
	{
		return (x.X == y.X && x.Y == y.Y && x.Z == y.Z);
	}
}
