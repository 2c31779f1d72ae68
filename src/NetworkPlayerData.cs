/*
 * Tracks one player's spawns, queued by priority, and the group ids it is partially or fully
 * subscribed to.
 */
using System.Collections.Generic;
using uLink;
using Priority_Queue;

public class NetworkPlayerData
{
    public NetworkPlayer NetworkPlayer;
    public readonly SimplePriorityQueue<HNetworkView> DeferredSpawns = new SimplePriorityQueue<HNetworkView>();
    /// <summary>
    /// Adding the same group id twice leaves the set unchanged.
    /// </summary>
    public readonly HashSet<int> PartialSubscriptions = new HashSet<int>();
    public readonly HashSet<int> FullSubscriptions = new HashSet<int>();

    /// <summary>
    /// Leaves NetworkPlayer unchanged.
    /// </summary>
    public void Reset()
    {
        PartialSubscriptions.Clear();
        FullSubscriptions.Clear();
        DeferredSpawns.Clear();
    }
}
