/*
 * Keeps the owning player subscribed to a 5 by 5 block of culling cells around its transform, plus
 * the cell of an optional server-owned parent tracker. SlowUpdate recomputes the wanted cells,
 * queues joins and delays leaves, and cancels any queued action that goes the opposite way instead
 * of adding a new one. Update applies at most one due leave or one join per frame. A cell stays
 * subscribed while either this tracker or the parent has joined it, and InvalidateCell re-checks
 * this whenever either side changes. The parent drives its side through SetParent,
 * ParentJoiningCell and ParentLeavingCell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Priority_Queue;
using uLink;
using Debug = UnityEngine.Debug;

[SDKScript]
public class NetworkCullCellTrackerPlayerOwned : SlowUpdater
{
	/// <summary>
	/// Seconds, measured against Time.time, that a dropped cell waits before the player leaves it;
	/// wanting the cell again within that time cancels the leave.
	/// </summary>
	public float CellCooldownPeriod = 60;


	private Transform _transform;
	private int[] _adjacentcyList;
	private HashSet<int> _activeCells;
	private HashSet<int> _newCells;
	public bool DebugRemove;
	private NetworkCullCellTrackerServerOwned _parentTracker;
	/// <summary>
	/// Pending queues: a cell moving the opposite way has its pending entry cancelled rather than
	/// being queued in both.
	/// </summary>
	private readonly HashSet<int> _cellsToJoin;
    private readonly Dictionary<int, float> _cellsToLeave;
    /// <summary>
    /// _parentJoinedCells holds the cells the parent has joined, and _localJoinedCells those this
    /// tracker has applied from its own queues; InvalidateCell subscribes to their union.
    /// </summary>
    private readonly HashSet<int> _parentJoinedCells;
    private readonly HashSet<int> _localJoinedCells;
    public bool DebugJoinNoCells;
    public bool StopUpdating;

	public NetworkCullCellTrackerPlayerOwned()
	{
		_activeCells = new HashSet<int>();
		_newCells = new HashSet<int>();
		_cellsToJoin = new HashSet<int>();
	    _cellsToLeave = new Dictionary<int, float>();
	    _parentJoinedCells = new HashSet<int>();
	    _localJoinedCells = new HashSet<int>();
	}

	public void Awake()
	{
		var cullGrid = NetworkCullManager.Instance.Grid;
		
		// There are 25 entries, for x and z from -2 to 2. Adding an entry to a cell id gives that
		// neighbour, so each pass wants up to 25 cells plus the parent's cell.
		_adjacentcyList = new int[25];

		var index = 0;
		for (var x = -2; x <= 2; x++)
		{
			for (var z = -2; z <= 2; z++)
			{
				_adjacentcyList[index++] = cullGrid.GetOffset(x, z);
			}
		}

		_transform = transform;
	}

	public override float SlowUpdate(float tickSizes)
	{
		var pos = _transform.position;
		int joiningGroupParent;

		var group = NetworkCullManager.Instance.GetGroupByPosition(pos);
		var curTime = Time.time;

		// Without a parent, the extra cell is the player's own cell; with a parent, it is the cell
		// the parent last moved into.
		if (_parentTracker == null)
		{
			joiningGroupParent = group;
		}
		else
		{
			joiningGroupParent = _parentTracker.LastGroupId;
		}


		_newCells.Clear();
		// With DebugJoinNoCells the wanted set stays empty, so every active cell is queued to
		// leave.
		if (!DebugJoinNoCells)
		{
			for (var i = 0; i < _adjacentcyList.Length; i++)
			{
				_newCells.Add(group + _adjacentcyList[i]);
			}

			if (!_newCells.Contains(joiningGroupParent))
			{
				_newCells.Add(joiningGroupParent);
			}
		}

        // Find cells to remove
        using (var existingEnumerator = _activeCells.GetEnumerator())
        {
            while (existingEnumerator.MoveNext())
            {
                var existing = existingEnumerator.Current;
                if (!_newCells.Contains(existing ))
                {
                    try
                    {
                        // A cell still waiting to be joined is dropped from the queue instead of
                        // being scheduled to leave. With the default 60, a cell dropped at time
                        // 100 is left at about 160 unless it is wanted again first.
                        if (!_cellsToJoin.Remove(existing))
                        {
                            _cellsToLeave[existing] = curTime + CellCooldownPeriod;
                        }
                    }
                    catch (Exception e)
                    {
                        // If queuing fails, the cell is kept in the new active set, so the next
                        // pass reconsiders it.
                        _newCells.Add(existing);
                    }
                }
            }
        }

        // Find cells to add
        using (var existingEnumerator = _newCells.GetEnumerator())
        {
            while (existingEnumerator.MoveNext())
            {
                var newCell = existingEnumerator.Current;
                if (!_activeCells.Contains(newCell))
				{
					// A cell whose leave is still pending is simply kept; otherwise it is queued
					// to join.
					if (!_cellsToLeave.Remove(newCell))
					{
						_cellsToJoin.Add(newCell);
					}
                }
            }

        }

        // Four lines for a row of memory saved!
        HNetworkManager.Instance.SetObjectGroup(networkView, joiningGroupParent);
		// The new set becomes the active one, and the old set is cleared and refilled at the start
		// of the next SlowUpdate.
		var tempSet = _activeCells;
		_activeCells = _newCells;
		_newCells = tempSet;

		return 5.0f;
	}

    public void Update()
    {
        if (StopUpdating) return;

        // While the owner is disconnected, the queues are kept but not applied.
        if (!networkView.owner.isConnected)
        {
            return;
        }

        // Only the first expired leave found is applied, then the method returns, so the
        // dictionary is never enumerated again after the removal. A due leave also takes priority
        // over any join that frame.
        if ( _cellsToLeave.Count > 0 ) {
            using ( var enumerator = _cellsToLeave.GetEnumerator () ) {
                while ( enumerator.MoveNext () ) {
                    var next = enumerator.Current;
                    if (next.Value < Time.time ) {
                        _localJoinedCells.Remove(enumerator.Current.Key);
                        InvalidateCell(enumerator.Current.Key);
                        _cellsToLeave.Remove (enumerator.Current.Key);
                        return;
                    }
                }
            }
        }

        // Joins go out one per frame in the set's enumeration order; for example, 26 queued cells
        // take 26 frames.
        if ( _cellsToJoin.Count > 0 ) {
            using ( var enumerator = _cellsToJoin.GetEnumerator () ) {
                enumerator.MoveNext ();
                _localJoinedCells.Add(enumerator.Current);
                InvalidateCell(enumerator.Current);
                _cellsToJoin.Remove (enumerator.Current);
                return;
            }
        }
    }

    public void InvalidateCell(int cell)
    {
        // A local leave of a cell the parent still holds keeps the player in that cell, and the
        // reverse also holds.
        var desired = _parentJoinedCells.Contains(cell) || _localJoinedCells.Contains(cell);

        if (desired)
        {
            HNetworkManager.Instance.AddPlayerToGroup(networkView.owner, cell);
        }
        else
        {
            // This method never sends a removal for cell 0.
            if (cell != 0)
            {
                HNetworkManager.Instance.RemovePlayerFromGroup(networkView.owner, cell);
            }
        }
    }

    public void SetParent(NetworkCullCellTrackerServerOwned parent)
    {
        // Setting the same parent again, null included, does nothing.
        if (parent == _parentTracker) return;

        if (_parentTracker != null)
        {
            // The old parent's RemoveChildTracker calls ParentLeavingCell for its cell before the
            // set is cleared.
            _parentTracker.RemoveChildTracker(this);
            _parentTracker = null;
        }
      
      _parentJoinedCells.Clear();

        if (parent != null)
        {
            // AddChildTracker calls ParentJoiningCell with the parent's LastGroupId at once, so
            // the player joins that cell without waiting for the next pass.
            parent.AddChildTracker(this);
            _parentTracker = parent;
   
        }
    }

    public void ParentJoiningCell(int cell)
    {
        _parentJoinedCells.Add(cell);
        InvalidateCell(cell);
    }

    public void ParentLeavingCell(int cell)
    {
        _parentJoinedCells.Remove(cell);
        InvalidateCell(cell);
    }

    /// <summary>
    /// Editor context-menu action that logs the active cells, the owner's full and partial
    /// subscriptions with each cell's centre, and the owner's pending spawn count.
    /// </summary>
    [ContextMenu ( "Dump" )]
	public void Dump()
	{
		foreach (var cell in _activeCells) {
			Debug.Log ( "Active cell " + cell + " location " + NetworkCullManager.Instance.Grid.GetCellCenter(cell) );
		}

		var player = HNetworkManager.Instance.GetPlayerData(networkView.owner);

        foreach ( var sub in player.FullSubscriptions) {
            Debug.Log ( "subscription cell " + sub + " location " + NetworkCullManager.Instance.Grid.GetCellCenter(sub) );
        }

        foreach ( var sub in player.PartialSubscriptions) {
            Debug.Log ( "part subscription cell " + sub + " location " + NetworkCullManager.Instance.Grid.GetCellCenter(sub) );
        }

        Debug.Log ( "Pending spawns " + player.DeferredSpawns.Count );
	}

}
