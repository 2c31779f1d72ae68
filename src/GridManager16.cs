using UnityEngine;

/// <summary>
/// A fixed grid whose cell ids fit in 16 bits: ROW_CELLS x ROW_CELLS cells centred on the origin,
/// numbered from firstCell up (so they stay clear of lower, reserved ids). A position off the grid
/// maps to firstCell - 1, the overflow id. Adding GetOffset(dx, dz) to an id moves it dx columns
/// and dz rows.
/// </summary>
public class GridManager16
{
	private const int ROW_CELLS = 250;
	private const int HALF = ROW_CELLS / 2;

	private readonly float _cellSize;
	private readonly int _firstCell;

	public GridManager16(float cellSize, int firstCell)
	{
		_cellSize = cellSize;
		_firstCell = firstCell;
	}

	public int GetCell(Vector3 position)
	{
		int x = Mathf.FloorToInt(position.x / _cellSize) + HALF;
		int z = Mathf.FloorToInt(position.z / _cellSize) + HALF;
		if (x < 0 || x >= ROW_CELLS || z < 0 || z >= ROW_CELLS)
		{
			return _firstCell - 1;
		}
		return _firstCell + x + z * ROW_CELLS;
	}

	public int GetOffset(int x, int z)
	{
		return x + z * ROW_CELLS;
	}

	/// <summary>
	/// The centre (x, z) of a cell.
	/// </summary>
	public Vector2 GetCellCenter(int cell)
	{
		int index = cell - _firstCell;
		int x = index % ROW_CELLS - HALF;
		int z = index / ROW_CELLS - HALF;
		return new Vector2((x + 0.5f) * _cellSize, (z + 0.5f) * _cellSize);
	}
}
