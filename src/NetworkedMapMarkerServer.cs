/*
 * Server half of a networked map marker. InstantiateMarker spawns the network object, binds the
 * MapMarkerData, assigns network groups and sends the buffered initial data. Global markers sit in
 * group 2; other markers sit in a private group whose members are the authorised players within
 * MaxDistance. SlowUpdate re-sends the position when the tracked transform drifts past the leash
 * and re-checks group membership for distance-limited markers, and each player spawn also
 * re-checks membership.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;

[SDKScript]
public class NetworkedMapMarkerServer : SlowUpdater, IPlayerSpawnedCallback
{
    public const float POSITION_SYNC_LEASH = 10;
    public Transform TrackedTransform;
    public Vector2 LastPositionSync;

    public MapMarkerData MarkerData = new MapMarkerData();

    /// <summary>
    /// Players currently added to the private group, compared against the fresh target set on each
    /// auth pass.
    /// </summary>
    private readonly HashSet<PlayerIdentity> _authedPlayers = new HashSet<PlayerIdentity>();
    private readonly HashSet<PlayerIdentity> _desiredAuthedPlayers = new HashSet<PlayerIdentity>();
    /// <summary>
    /// Reused scratch list, so entries can be removed from _authedPlayers after the loop over it
    /// ends; a HashSet cannot change during foreach.
    /// </summary>
    private readonly List<PlayerIdentity> _playersToRemove = new List<PlayerIdentity>();

    public override void NetworkStart()
    {
        Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
        LastPositionSync = Vector3.zero;
        TrackedTransform = transform;
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();

        Singleton<GameManager>.Instance.OnPlayerSpawned.Remove(this);
    }

    public void OnPlayerSpawned(PlayerSession session)
    {
        InvalidatePlayerAuth();
    }

    public void SendInitialData()
    {
        CapturePositionData();
        var buffered = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(567);
        MarkerData.WriteStatic(buffered.Stream);
        MarkerData.WriteInfrequent(buffered.Stream);
        this.RPCS("InitialData", RPCMode.Auth, true, buffered, null);
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Squared distances avoid a square root. With a leash of 10 the threshold is 100, so a
        // move from (0,0) to (6,8) gives exactly 100 and does not sync, while (6,9) gives 117 and
        // does.
        var distSinceLastSync = (LastPositionSync - TrackedTransform.position.xz()).sqrMagnitude;
        if (distSinceLastSync > POSITION_SYNC_LEASH * POSITION_SYNC_LEASH)
        {
            InvalidatePosition();
        }

        // Markers that are Global, or whose MaxDistance is 99999 or more, skip the periodic
        // membership check.
        if (!MarkerData.Global && MarkerData.MaxDistance < 99999f)
        {
            InvalidatePlayerAuth();
        }
        return 5;
    }

    public void InvalidatePosition()
    {
        CapturePositionData();
        var buffered = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(568);
        MarkerData.WritePosition(buffered.Stream);
        // Earlier buffered PositionUpdate RPCs are removed before the new one is sent.
        RemoveRPCsByName("PositionUpdate");
        this.RPCS("PositionUpdate", RPCMode.Auth, true, buffered, null);
    }

    public void InvalidateInfrequent()
    {
        var buffered = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(569);
        MarkerData.WriteInfrequent(buffered.Stream);
        RemoveRPCsByName("InfrequentUpdate");
        this.RPCS("InfrequentUpdate", RPCMode.Auth, true, buffered, null);
    }

    private void CapturePositionData()
    {
        MarkerData.Position = TrackedTransform.position;
        LastPositionSync = MarkerData.Position.xz();
    }

    public void InvalidateGlobal()
    {
        // A private group is allocated only once; any PrivateGroupId above zero is reused.
        if (!MarkerData.Global && networkView.PrivateGroupId <= 0)
        {
            networkView.PrivateGroupId = Singleton<NetworkCullManager>.Instance.AllocateSpecialNetworkGroup();
        }
        Singleton<HNetworkManager>.Instance.SetObjectGroup(networkView, (!MarkerData.Global) ? networkView.PrivateGroupId : 2);
    }

    public void InvalidatePlayerAuth()
    {
        if (MarkerData.Global)
        {
            Singleton<HNetworkManager>.Instance.SetObjectGroup(networkView, 2);
            return;
        }
        InvalidateGlobal();
        // If the object is not currently in its private group, membership is left untouched.
        if(networkView.PrivateGroupId != networkView.GroupId)
        {
            return;
        }
        var targetAuthList = GetTargetAuthList();
        // The first pass adds every fully connected target; HashSet.Add ignores players who are
        // already recorded.
        foreach (var authorised in targetAuthList)
        {
            if (!authorised.FullyConnected())
            {
                continue;
            }
            var networkPlayer = authorised.ConnectedSession.Player;
            Singleton<HNetworkManager>.Instance.AddPlayerToGroup(networkPlayer, networkView.GroupId);
            _authedPlayers.Add(authorised);
        }
        _playersToRemove.Clear();
        // The second pass drops disconnected players from the record without any group call, and
        // removes connected players who are no longer targets from the group.
        foreach (var authorised in _authedPlayers)
        {
            if (!authorised.FullyConnected())
            {
                _playersToRemove.Add(authorised);
                continue;
            }
            if (targetAuthList.Contains(authorised))
            {
                continue;
            }
            var networkPlayer = authorised.ConnectedSession.Player;
            Singleton<HNetworkManager>.Instance.RemovePlayerFromGroup(networkPlayer, networkView.GroupId);
            _playersToRemove.Add(authorised);
        }
        for (int i = 0; i < _playersToRemove.Count; i++)
        {
            var player = _playersToRemove[i];
            _authedPlayers.Remove(player);
        }
        _playersToRemove.Clear();
    }

    private HashSet<PlayerIdentity> GetTargetAuthList()
    {
        var maxDist = MarkerData.MaxDistance * MarkerData.MaxDistance;
        // Returns the shared _desiredAuthedPlayers set, which is cleared on every call, so its
        // contents are valid only until the next call.
        var result = _desiredAuthedPlayers;
        result.Clear();
        foreach (var authorised in MarkerData.AuthorisedPlayers)
        {
            if (!authorised.FullyConnected())
            {
                continue;
            }
            var playerPos = authorised.ConnectedSession.WorldPlayerEntity.Transform.position;

            // Uses the last captured marker position and a strict squared test. With MaxDistance
            // 50 the limit is 2500, so a player 40 units away (1600) is included and one exactly
            // 50 away is not.
            var distSqr = (MarkerData.Position - playerPos).sqrMagnitude;
            if (distSqr < maxDist)
            {
                result.Add(authorised);
            }
        }
        return result;
    }

    public static NetworkedMapMarkerServer InstantiateMarker(MapMarkerData data)
    {
        var networkedConfig = Singleton<RuntimeAssetManager>.Instance.RefList.NetworkedMapMarker.GetComponent<NetworkInstantiateConfig>();
        var instantiated = Singleton<HNetworkManager>.Instance.NetInstantiate(NetworkPlayer.server, networkedConfig, data.Position, Quaternion.Euler(data.Rotation), 0, 0, !data.Global);
        var server = instantiated.GetComponent<NetworkedMapMarkerServer>();
        data.NetworkObject = server;
        server.MarkerData = data;
        // Groups are assigned before the buffered initial data RPC is sent.
        server.InvalidatePlayerAuth();
        server.SendInitialData();
        return server;
    }
}
