/*
 * Moves a server-side networked object between culling groups as it travels, keeping child player
 * trackers and nested child views in step. On the server, OnNetInstantiate places the object in
 * the cell at its position. SlowUpdate then recomputes the cell and, when it changes, tells the
 * children to join the new cell, moves the object and its nested views, tells the children to
 * leave the old cell and stores LastGroupId. When CustomDistanceMode is turned on, a
 * PrivateNetworkGroupManager puts the object in a private group instead and subscribes every fully
 * connected player within CustomDistance. That manager calls back into this class through
 * IJoinCellsCallbacks for the same join and leave steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class NetworkCullCellTrackerServerOwned : SlowUpdater, IJoinCellsCallbacks
{
	private Transform _transform;
    [NonSerialized]
    public int LastGroupId;
    private NestedNetworkViews _nestedViews;
    private HashSet<NetworkCullCellTrackerPlayerOwned> _childrenTrackers;
    public bool CustomDistanceMode;
    public float CustomDistance = 500.0f;
    
    /// <summary>
    /// The mode actually applied; SlowUpdate compares it with CustomDistanceMode to detect a toggle
    /// and switch exactly once.
    /// </summary>
    private bool _effectiveCustomDistanceMode;
    private PrivateNetworkGroupManager _privateGroupManager = new PrivateNetworkGroupManager();

	public void Awake()
	{
		_transform = transform;
        _nestedViews =  GetComponent<NestedNetworkViews>();
        _childrenTrackers = new HashSet<NetworkCullCellTrackerPlayerOwned>();
    }


    public override void OnNetInstantiate()
	{
        base.OnNetInstantiate();

		if (!uLink.Network.isServer)
		{
			return;
		}
		var groupId = NetworkCullManager.Instance.GetGroupByPosition(_transform.position);
        HNetworkManager.Instance.SetObjectGroup(networkView, groupId);
        LastGroupId = groupId;
        _privateGroupManager.Initialize(networkView);
        _privateGroupManager.SetCallbacks(this);

        // Each instantiation starts in normal cell mode, overriding any value of
        // CustomDistanceMode set in the inspector.
        _effectiveCustomDistanceMode = false;
        CustomDistanceMode = false;

	}

	public override void OnNetDestroy()
	{
        base.OnNetDestroy();

        _privateGroupManager.Teardown();
      
	}

	public override float SlowUpdate(float tickSizes)
	{
        if (!uLink.Network.isServer)
        {
            return 0.0f;
        }

        if (_effectiveCustomDistanceMode != CustomDistanceMode)
        {
            if (CustomDistanceMode)
            {
              // The wanted player set is filled before Activate, so the InvalidatePlayerAuth call
              // inside Activate already has players to add.
              UpdatePlayerAuth();
                _privateGroupManager.Activate();
                
            }
            else
            {
                // Leaving custom mode gives the manager the cell at the current position, so the
                // object and its children return to normal culling there.
                var replacementGroup = NetworkCullManager.Instance.GetGroupByPosition(_transform.position);
                _privateGroupManager.DeActivate(replacementGroup);
            }
            
                
            _effectiveCustomDistanceMode = CustomDistanceMode;
        }

        if (_effectiveCustomDistanceMode)
        {   
            UpdatePlayerAuth();
            LastGroupId = _privateGroupManager.GetPrivateGroupId();
            return 2.0f;
        }

        
        var pos = _transform.position;
        var group = NetworkCullManager.Instance.GetGroupByPosition(pos);
        // A negative or very large cell id counts as outside the grid, and the object is destroyed
        // instead of moved.
        if (group > 2147473648 || group < 0)
        {
            HNetworkManager.Instance.NetDestroy ( networkView );
            Debug.LogWarning ( "Object outside normal cell positions " + pos );
            return 10.0f;
        }

        if (group == LastGroupId)
        {
            return 0.1f;
        }

        // The order is fixed: children join the new cell before the object moves and leave the old
        // one only afterwards. For example, moving from cell 10 to 11, children join 11, the
        // object and nested views move to 11, then children leave 10.
        OnBeforeJoinGroup(group);
        
        HNetworkManager.Instance.SetObjectGroup(networkView, group);

        OnAfterJoinGroup(group);

        OnAfterLeavingGroup(LastGroupId);

        LastGroupId = group;

		return 2.0f;

	}

    void UpdatePlayerAuth()
    {
        // Squared so it can be compared with squared distances without square roots; the default
        // 500 gives 250000.
        var maxRange = CustomDistance * CustomDistance;
        var players = _privateGroupManager.DesiredAuthedPlayers;

        players.Clear();

        var thisPos = _transform.position;


      
        var sessions = GameManager.Instance.GetSessions();
        foreach ( var session in sessions) {
            var identity = session.Value.Identity;

            // Players who are not fully connected are skipped, since their position comes from the
            // connected session's player entity.
            if ( !identity.FullyConnected() ) continue;

            var pos = identity.ConnectedSession.WorldPlayerEntity.Transform.position;

            float sqrDist = (thisPos - pos).sqrMagnitude;
            if ( sqrDist < maxRange ) {
                players.Add ( identity );
            }
           
        }
        _privateGroupManager.InvalidatePlayerAuth();
    }

    public void OnAfterLeavingGroup(int group)
    {
      

        // Null entries, such as destroyed trackers, are skipped.
        var e = _childrenTrackers.GetEnumerator();

        while (e.MoveNext())
        {
            var child = e.Current;
            if (child != null)
            {
                child.ParentLeavingCell(group);
                
            }
        }
    }

    public void OnBeforeJoinGroup(int centerPoint)
    {
        var e = _childrenTrackers.GetEnumerator();

        while (e.MoveNext())
        {
            var child = e.Current;
            if (child != null)
            {
                child.ParentJoiningCell(centerPoint);
              
            }
        }
    }

    public void OnAfterJoinGroup(int cell)
    {
        // Nested child views follow the object's cell; both this class and the private group
        // manager call this after the object's own group is set.
        if (_nestedViews != null)
        {
            for (var idx = 0; idx < _nestedViews.ChildViews.Length; idx++)
            {
                HNetworkManager.Instance.SetObjectGroup(_nestedViews.ChildViews[idx], cell);
            }
        }   

    }


	/// <summary>
	/// A new child joins the parent's current cell immediately.
	/// </summary>
	public void AddChildTracker(NetworkCullCellTrackerPlayerOwned tracker)
    {
        _childrenTrackers.Add(tracker);    
        tracker.ParentJoiningCell(LastGroupId);  

    }

	public void RemoveChildTracker(NetworkCullCellTrackerPlayerOwned tracker)
    {
       // Only a tracker that was registered gets ParentLeavingCell, so a second removal does
       // nothing.
       if (_childrenTrackers.Remove(tracker))
       {
            tracker.ParentLeavingCell(LastGroupId);
       }
    }

    [ContextMenu ( "Dump" )]
    public void Dump() {
        Debug.Log ( "Currently in cell " + LastGroupId + " location " + NetworkCullManager.Instance.Grid.GetCellCenter(LastGroupId) );
    }

}
