/*
 * Answers proximity queries over tracked objects through a GeoGrid created in Start or
 * Reinitalize, which has to run before Register or any query. Registered objects get an integer
 * UID. A query turns the world range into a cell radius, collects UIDs from the culled cells, then
 * filters them by exact distance. Results come back in lists owned by this instance, which the
 * next query of the same kind and Deregister clear, so callers must copy anything they keep.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using PathologicalGames;

public class EntityTracker : Singleton<EntityTracker>
{
	public float CellSize = 50;
	private GeoGrid _geoGrid;
	private readonly List<KeyValuePair<float, ITrackedObject>> _sortBuffer; 
	private readonly List<ITrackedObject> _unSortedBuffer; 

	public bool IsDebug = false;

	private DuplicateKeyComparer _comparer;

	public EntityTracker()
	{
		_sortBuffer = new List<KeyValuePair<float, ITrackedObject>>();
		_unSortedBuffer = new List<ITrackedObject>();
		_comparer = new DuplicateKeyComparer();
	}

	public Vector2 Offset
	{
		get { return new Vector2(CellSize / 2, CellSize / 2); }
	}

	private void Start()
	{
		Reinitalize();
	}

	/// <summary>
	/// The new grid starts empty, so objects registered with the old one are not found until they
	/// register again.
	/// </summary>
	public void Reinitalize()
	{
		if (_geoGrid != null)
		{
			_geoGrid.Dispose();
		}
		_geoGrid = new GeoGrid(CellSize);
	}

	public List<PooledIntList> GetNearestNeighboursRaw(Vector3 position, float range)
	{
		return _geoGrid.RangeCull(position, Mathf.CeilToInt(range / CellSize));
	}

	public List<KeyValuePair<float, ITrackedObject>> GetNearestNeighbours(Vector3 position, float range)
	{
		// One extra cell widens the cull: for range 120 and CellSize 50 the cell radius is
		// ceil(2.4) + 1 = 4.
		var positions = _geoGrid.RangeCull(position, Mathf.CeilToInt(range / CellSize) + 1);

		_sortBuffer.Clear();
		for (int i = 0; i < positions.Count; i++)
		{
			for (int j = 0; j < positions[i].Count; j++)
			{
				if (!_geoGrid.UIDExists(positions[i][j])) continue;
				var o = _geoGrid.FindByUID(positions[i][j]);
				if (object.Equals(o, null)) continue;
				if (o.GetGameObject() == null) continue;
				float distance = Vector3.Distance(position, o.GetCachedPosition());
				// Strict comparison: an object exactly at range is left out here but kept by the
				// unsorted query, which uses <=.
				if (distance < range)
					_sortBuffer.Add(new KeyValuePair<float, ITrackedObject>(distance, o));
			}
		}
		_sortBuffer.Sort(_comparer);
		return _sortBuffer;
	}

	public List<ITrackedObject> GetNearestNeighboursUnsorted(Vector3 position, float range)
	{
		var positions = _geoGrid.RangeCull(position, Mathf.CeilToInt(range / CellSize) + 1);

		_unSortedBuffer.Clear();
		for (int i = 0; i < positions.Count; i++)
		{
			for (int j = 0; j < positions[i].Count; j++)
			{
				if (!_geoGrid.UIDExists(positions[i][j])) continue;
				var o = _geoGrid.FindByUID(positions[i][j]);
				if (object.Equals(o, null)) continue;
				if (o.GetGameObject() == null) continue;
				float distance = Vector3.Distance(position, o.GetCachedPosition());
				if (distance <= range)
					_unSortedBuffer.Add(o);
			}
		}
		return _unSortedBuffer;
	}

	public int Register(ITrackedObject trackedObject)
	{
		return _geoGrid.Register(trackedObject);
	}

	public void Deregister(int trackedId, ITrackedObject trackedObject)
	{
		if (_geoGrid != null)
		{
			_geoGrid.Deregister(trackedId, trackedObject);
		}
		// Lists returned by earlier queries are these same instances, so they are emptied here
		// too.
		_unSortedBuffer.Clear();
		_sortBuffer.Clear();
	}

	public ITrackedObject GetObjectByUID(int uid)
	{
		return _geoGrid.FindByUID(uid);
	}

	public T GetObjectByUID<T>(int uid) where T : class, ITrackedObject
	{
		var rawObject = _geoGrid.FindByUID(uid);
		// Returns null both when the UID is unknown and when the object is not a T.
		if(rawObject is T)
			return rawObject as T;
		return null;
	}

	public GridPos GetGridPos(Vector3 position)
	{
		return new GridPos(position, Offset, CellSize);
	}
}
