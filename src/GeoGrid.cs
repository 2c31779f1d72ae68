/*
 * Buckets tracked objects into square cells on the world X/Z plane and issues integer UIDs for
 * them. Three dictionaries have to stay in step: cell to UID list, UID to last cell, and UID to
 * object. Register fills all three, Deregister removes from them, and the PositionChanged handler
 * moves a UID between cell lists when its object changes cell. Cell lists come from
 * ClassInstancePool and go back once empty, so only occupied cells have keys. RangeCull returns
 * those live lists in a static buffer shared by every instance.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System;
using System.Linq;
using PathologicalGames;

[Pool(500, false)]
public class PooledIntList : List<int>
{
	protected const int LIST_ALLOC_SIZE = 500;

	public PooledIntList(int capacity) : base(capacity)
	{

	}

	public PooledIntList() : base(LIST_ALLOC_SIZE)
	{
		
	}
}

public class GeoGrid
{
	private static List<PooledIntList> _rangeCullBuffer;

	private readonly float _cellSize;
	private readonly Dictionary<int, GridPos> _positionHistory;
	private readonly Dictionary<GridPos, PooledIntList> _trackedObjects;
	private readonly Dictionary<int, ITrackedObject> _uidMappings;
	private ClassInstancePool _classInstancePool;
	private Queue<int> _disposedUIDs;

	
	private int _lastAllocatedUID;

	public GeoGrid(float cellSize)
	{
		_cellSize = cellSize;

		_positionHistory = new Dictionary<int, GridPos>();
		_trackedObjects = new Dictionary<GridPos, PooledIntList>(new GridPosComparerComparer());
		_uidMappings = new Dictionary<int, ITrackedObject>();

		_rangeCullBuffer = new List<PooledIntList>();

		_disposedUIDs = new Queue<int>();

		// Register pre-increments, so the first UID issued is int.MinValue + 2; int.MinValue
		// itself is logged as an error if it ever comes out.
		_lastAllocatedUID = int.MinValue + 1;

		_classInstancePool = Singleton<ClassInstancePool>.Instance;
	}

	public int Register(ITrackedObject trackingObject)
	{
		int uid;

		// Deregistered UIDs are reused first-in first-out before any new one is issued.
		if (_disposedUIDs.Count > 0)
		{
			uid = _disposedUIDs.Dequeue();
		}
		else
		{
			uid = ++_lastAllocatedUID;
		}

		if (uid == int.MinValue)
		{
			Debug.LogError("Something went wrong with assigning a UID!", trackingObject.GetGameObject());
		}

		var gridPos = new GridPos(trackingObject.GetCachedPosition(), Vector3.zero, _cellSize);;

		if (!_trackedObjects.ContainsKey(gridPos))
		{
			_trackedObjects[gridPos] = _classInstancePool.GetNewInstance<PooledIntList>();
		}

		_trackedObjects[gridPos].Add(uid);
		// Dictionary.Add throws if the UID is already present, so a UID must not be registered
		// twice.
		_positionHistory.Add(uid, gridPos);
		_uidMappings.Add(uid, trackingObject);
		trackingObject.PositionChanged += UpdateObjectPosition;
		return uid;
	}

	public void Deregister(int trackedId, ITrackedObject trackingObject)
	{
		trackingObject.PositionChanged -= UpdateObjectPosition;

		GridPos gridPos;
		if (!_positionHistory.TryGetValue(trackedId, out gridPos))
		{
			Debug.LogWarning("Tried to deregister without anything in the position history!", trackingObject.GetGameObject());
			return;
		}
		_positionHistory.Remove(trackedId);

		if (!_trackedObjects[gridPos].Remove(trackedId))
		{
			Debug.Log("Didn't find object in all tracking grid cell");
			return;
		}

		if (!_uidMappings.Remove(trackedId))
		{
			Debug.Log("Didn't find object in uid mappings");
			return;
		}

		// The value queued is what the object's GetUID returns, read before ResetUID is called.
		_disposedUIDs.Enqueue(trackingObject.GetUID());

		trackingObject.ResetUID();

		PooledIntList gridMembers = _trackedObjects[gridPos];
		if (gridMembers.Count == 0)
		{
			_classInstancePool.ReleaseInstance(gridMembers);
			_trackedObjects.Remove(gridPos);
		}
	}

	private void UpdateObjectPosition(ITrackedObject trackedObject)
	{
		var id = trackedObject.GetUID();
		// With the zero offset a cell is floor(x / cellSize), floor(z / cellSize); for cellSize
		// 50, (-10, y, 75) lands in cell (-1, 1).
		GridPos newGridPos = new GridPos(trackedObject.GetCachedPosition(), Vector3.zero, _cellSize);

		GridPos oldGridPos;
		if (!_positionHistory.TryGetValue(id, out oldGridPos))
		{
			Debug.LogError("Tried to get position histry for object with UID " + id + " but none was found.", trackedObject.GetGameObject());
			return;
		}

		if (newGridPos.X == oldGridPos.X && newGridPos.Y == oldGridPos.Y)
		{
			return;
		}

		if (!_trackedObjects.ContainsKey(newGridPos))
		{
			_trackedObjects.Add(newGridPos, _classInstancePool.GetNewInstance<PooledIntList>());
		}

		// The old list is held before removal so it can be returned to the pool and its key
		// dropped if this move emptied it.
		PooledIntList oldCellList = _trackedObjects[oldGridPos];
		_trackedObjects[oldGridPos].Remove(id);
		_trackedObjects[newGridPos].Add(id);
		_positionHistory[id] = newGridPos;

		if (oldCellList.Count == 0)
		{
			_classInstancePool.ReleaseInstance(oldCellList);
			_trackedObjects.Remove(oldGridPos);
		}
	}

	public List<PooledIntList> RangeCull(Vector3 position, int range)
	{
		GridPos centerPos = new GridPos(position , Vector3.zero , _cellSize ); 
		// Range is a radius in cells. The loop walks a square of half-width max(range - 1, 1) and
		// keeps cells whose squared cell distance is at most max(range², 2). For range 1 or less
		// that is the full 3x3 block. For range 4 it is a 7x7 block without its four corners,
		// which sit at squared distance 18 > 16.
		int negRange = range - 1;

		if (negRange < 1)
		{
			negRange = 1;
		}

		float cullDistance = range * range;

		if (cullDistance < 2)
		{
			cullDistance = 2;
		}

		_rangeCullBuffer.Clear();
		for (int x = -1 * negRange; x <= negRange; x++)
		{
			for (int y = -1*negRange; y <= negRange; y++)
			{
				GridPos cellPos  = new GridPos(centerPos.X + x, centerPos.Y + y);

				float tdist = GridPos.RealDistanceSqrd(centerPos, cellPos);

				if (tdist > cullDistance)
				{
					continue;
				}
				
				PooledIntList cellList;
				if (!_trackedObjects.TryGetValue(cellPos, out cellList) || cellList == null)
				{
					continue;
				}

				// The buffer holds the dictionary's own lists, so they change as objects move, and
				// the buffer itself is cleared by the next call.
				_rangeCullBuffer.Add(_trackedObjects[cellPos]);
			}
		}
		return _rangeCullBuffer;
	}

	public GridPos[] GetGridPosArray()
	{
		return _trackedObjects.Keys.ToArray();
	}

	public int GetPopulation(GridPos position)
	{
		if (!_trackedObjects.ContainsKey(position))
		{
			return 0;
		}

		return _trackedObjects[position].Count;
	}

	public bool UIDExists(int uid)
	{
		if (!_uidMappings.ContainsKey(uid))
		{
			return false;
		}
		// object.Equals defers to the stored object's Equals override, so an implementer that
		// compares equal to null, as a destroyed UnityEngine.Object does, counts as absent.
		if (object.Equals(_uidMappings[uid], null))
		{
			return false;
		}
		return true;
	}

	public ITrackedObject FindByUID(int uid)
	{
		if (UIDExists(uid))
		{
			return _uidMappings[uid];
		}
		return null;
	}

	public List<ITrackedObject> FindAllByType<T>() where T : class, ITrackedObject
	{
		List<ITrackedObject> found = new List<ITrackedObject>();

		foreach (KeyValuePair<GridPos, PooledIntList> pair in _trackedObjects)
		{
			for (int j = 0; j < pair.Value.Count; j++)
			{
				int uid =  pair.Value[j];

				ITrackedObject trackedObject = FindByUID(uid);

				if (trackedObject is T)
				{
					found.Add(trackedObject);
				}
			}
		}

		return found;
	}

	/// <summary>
	/// Throws KeyNotFoundException for a cell with no entry, and empty cells have their entries
	/// removed.
	/// </summary>
	public List<int> GetTrackedObjectsInCell(GridPos gridPos)
	{
		return _trackedObjects[gridPos];
	}

	public void Dispose()
	{
		_classInstancePool.ReleaseAllOfType<PooledIntList>();
	}
}
