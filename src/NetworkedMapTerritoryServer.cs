/*
 * Server half of a territory marker. InvalidateData replaces any earlier SyncData RPC with one
 * carrying the first authorised clan's view id, or an unassigned id when there is none. It also
 * sends the attack, point and loot state of TargetMarker, which must be set before InvalidateData
 * runs.
 */
using System;
using UnityEngine;
using uLink;
using System.Linq;

[SDKScript]
public class NetworkedMapTerritoryServer : SlowUpdater
{
    [NonSerialized]
    public TerritoryControlMarker TargetMarker;

    public override void NetworkStart()
    {
    }

    public void InvalidateData()
    {
        RemoveRPCsByName("SyncData");
        var authorizedClan = TargetMarker.Stake.AuthorizedClans.FirstOrDefault();
        this.RPC("SyncData", RPCMode.Auth, authorizedClan == null ? HNetworkViewID.unassigned : authorizedClan.networkView.viewID, TargetMarker.Stake.IsUnderAttack(), TargetMarker.GetPointAccumPercent(), TargetMarker.GetHasLoot());
    }

    public void SendInitialData()
    {
        InvalidateData();
    }
}
