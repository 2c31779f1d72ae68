using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Manages the network cull grid
/// </summary>
public class NetworkCullManager : Singleton<NetworkCullManager>
{
    /// <summary>
    /// The reserved number of network groups.
    /// This shouldn't really ever change unless a new group type is added
    /// </summary>
    public const int RESERVED_GROUP_MAX = 2048;
    /// <summary>
    /// The 'magic' group for overflow (off grid) objects
    /// </summary>
    public const int GROUP_OVERFLOW = RESERVED_GROUP_MAX;
    
    /// <summary>
    /// The internal grid
    /// </summary>
    public GridManager16 Grid;

    /// <summary>
    /// the internal net id count pool
    /// </summary>
    private Queue<int> _viewGroupIds = new Queue<int>();
    /// <summary>
    /// internal store of 'um-allocated' ids -> lets us destroy unused ids (probably a waste)
    /// </summary>
    private HashSet<int> _unAllocatedGroupIds = new HashSet<int>();

    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkCullManager()
    {
        //fixed cell size, cell count.
        Grid = new GridManager16(80f, RESERVED_GROUP_MAX+1);

        //start at 10, end before 2030
        for (int index = 10; index < RESERVED_GROUP_MAX - 18; index++)
        {
            // Ids 10 to 2029 can be handed out, 2020 in all; the grid uses up to 2048 cells, so
            // the two ranges overlap.
            this._viewGroupIds.Enqueue(index);
            this._unAllocatedGroupIds.Add(index);
        }

    }

    //get our grid id from a position - this is the network group.
    public int GetGroupByPosition( Vector3 position )
    {
        return this.Grid.GetCell(position);
    }
    
    /// <summary>
    /// Allocates a net id
    /// </summary>
    /// <returns></returns>
    public int AllocateSpecialNetworkGroup()
    {
        if(this._viewGroupIds.Count == 0) {
            Debug.LogError( "Out of view group ids, possible leak?" );
            // The overflow group is handed out when none are left; its return is ignored, so it
            // never enters the pool.
            return GROUP_OVERFLOW;
        }

        int newId = this._viewGroupIds.Dequeue();
        this._unAllocatedGroupIds.Remove( newId );
        return newId;
    }

    /// <summary>
    /// returns a net id to the pool
    /// </summary>
    /// <param name="group"></param>
    public void ReturnSpecialNetworkGroup( int group )
    {
        if(group == GROUP_OVERFLOW) {
            return;
        }

        // A HashSet Add returning false means the id is already free, so a second return is
        // blocked and the queue never holds it twice.
        if ( this._unAllocatedGroupIds.Add(group) == false)
        {
            Debug.LogError("View groupid (likely for map markers) returned twice. Blocked to avoid leak.");
            return;
        }

        this._viewGroupIds.Enqueue(group);
        // The network group is destroyed when its id comes back, so the next holder starts with an
        // empty group.
        HNetworkManager.Instance.DestroyNetworkGroup( group );
    }
}
