using UnityEngine;

/// <summary>
/// Maps world XZ positions to integer cell ids on a square grid centred on the origin. A cell id
/// is column + row * ROW_STRIDE (both shifted to be positive), so adding GetOffset(dx, dy) to an id
/// moves it dx columns and dy rows.
/// </summary>
public class GridManagerInt
{
	private const int ROW_STRIDE = 32768;
	private const int HALF = ROW_STRIDE / 2;

	private readonly float _gridSize;

	/// <summary>
	/// The edge length of a cell in world units: the cell size times the scale.
	/// </summary>
	public float GRID_SIZE
	{
		get { return _gridSize; }
	}

	public GridManagerInt(float gridSize, float scale)
	{
		_gridSize = gridSize * scale;
	}

	public int GetCell(Vector3 position)
	{
		int x = Mathf.Clamp(Mathf.FloorToInt(position.x / _gridSize), -HALF, HALF - 1);
		int z = Mathf.Clamp(Mathf.FloorToInt(position.z / _gridSize), -HALF, HALF - 1);
		return (x + HALF) + (z + HALF) * ROW_STRIDE;
	}

	/// <summary>
	/// The centre (x, z) of a cell.
	/// </summary>
	public Vector2 GetCellCenter(int cell)
	{
		int x = cell % ROW_STRIDE - HALF;
		int z = cell / ROW_STRIDE - HALF;
		return new Vector2((x + 0.5f) * _gridSize, (z + 0.5f) * _gridSize);
	}

	/// <summary>
	/// The centre (x, z) of the cell holding position.
	/// </summary>
	public Vector2 GetCellCenter(Vector3 position)
	{
		return GetCellCenter(GetCell(position));
	}

	public int GetOffset(int dx, int dy)
	{
		return dx + dy * ROW_STRIDE;
	}

	/// <summary>
	/// The id offset for a world shift (x, z), rounded to whole cells.
	/// </summary>
	public int GetOffset(Vector2 amount)
	{
		return GetOffset(Mathf.RoundToInt(amount.x / _gridSize), Mathf.RoundToInt(amount.y / _gridSize));
	}

	/// <summary>
	/// A uniformly random (x, z) point inside a cell.
	/// </summary>
	public Vector2 GetRandomPointInCell(int cell)
	{
		Vector2 center = GetCellCenter(cell);
		float half = _gridSize * 0.5f;
		return new Vector2(center.x + Random.Range(-half, half), center.y + Random.Range(-half, half));
	}
}
