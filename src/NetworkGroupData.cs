/*
 * Records for one group id which players are fully or partially subscribed and which network views
 * belong to it.
 */
using System.Collections.Generic;
using uLink;

public class NetworkGroupData
{
    public int GroupId;
    public List<NetworkPlayer> SubscribedPlayers;
    public List<NetworkPlayer> PartiallySubscribedPlayers;
    public List<HNetworkView> Views;

    /// <summary>
    /// All three lists are created here, so a new instance starts with empty, non-null lists.
    /// </summary>
    public NetworkGroupData()
    {
        SubscribedPlayers = new List<NetworkPlayer>();
        Views = new List<HNetworkView>();
        PartiallySubscribedPlayers = new List<NetworkPlayer>();
    }
}
