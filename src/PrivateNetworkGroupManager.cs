/*
 * Lets one network view use a private network group instead of its position cell, so only chosen
 * players receive it. Initialize binds the view and SetCallbacks sets the listener. Activate
 * allocates a special group from the cull manager, subscribes players and moves the view into it.
 * DeActivate moves the view to a replacement group and returns the special group.
 * InvalidatePlayerAuth reconciles the subscribed players with DesiredAuthedPlayers, which the
 * owner fills before calling it.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

public class PrivateNetworkGroupManager
{
    private HNetworkView _networkView = null;
    /// <summary>
    /// _authedPlayers holds the players this manager has added to the private group, and
    /// DesiredAuthedPlayers those who should be in it.
    /// </summary>
    private readonly HashSet<PlayerIdentity> _authedPlayers = new HashSet<PlayerIdentity>();
    public readonly HashSet<PlayerIdentity> DesiredAuthedPlayers = new HashSet<PlayerIdentity>();
    /// <summary>
    /// A scratch list, so players can be dropped from _authedPlayers once its enumeration ends.
    /// </summary>
    private readonly List<PlayerIdentity> _playersToRemove = new List<PlayerIdentity>();
    private bool _privateGroupActive = false;
    /// <summary>
    /// Holds -1 while no private group is held.
    /// </summary>
    private int _networkViewPrivateGroupId = -1;
    private IJoinCellsCallbacks _cellCallbacks = null;

    public void Initialize(HNetworkView networkView)
    {
        // A null view also clears the wanted players; a real view keeps any already set.
        if (networkView == null)
        {
            DesiredAuthedPlayers.Clear();
        }

        _authedPlayers.Clear();
        _playersToRemove.Clear();
        // -1 means no replacement group, so DeActivate skips the before-join and after-join
        // callbacks.
        DeActivate(-1);
        _networkView = networkView;
    }

    public int GetPrivateGroupId()
    {
        return _networkViewPrivateGroupId;
    }

    public void Teardown()
    {
        DesiredAuthedPlayers.Clear();
        _authedPlayers.Clear();
        _playersToRemove.Clear();
        DeActivate(-1);
        _networkView = null;
        SetCallbacks(null);
    }

    public void DeActivate(int replacementGroup)
    {
        if (_privateGroupActive)
        {
            // Only a view still holding a positive private group id is moved back; in every case
            // the manager ends up inactive.
            if (_networkView != null && _networkView.PrivateGroupId > 0)
            {
                var oldCell = _networkViewPrivateGroupId;
                _networkViewPrivateGroupId = -1;
                _privateGroupActive = false;

                // prepare our comeback;
                if (replacementGroup != -1)
                {
                   // Children join the replacement cell before the view moves and leave the old
                   // private group only afterwards, matching a normal cell move.
                   _cellCallbacks.OnBeforeJoinGroup(replacementGroup);
                }
                

                _networkView.PrivateGroupId = -1;
                HNetworkManager.Instance.SetObjectGroup(_networkView, replacementGroup);
                

                if (replacementGroup != -1)
                {   
                    _cellCallbacks.OnAfterJoinGroup(replacementGroup);
                }

                if (_cellCallbacks != null )
                {
                     _cellCallbacks.OnAfterLeavingGroup(oldCell);
                }
                
                // The special group goes back to the cull manager only after the view and its
                // children have been moved off it.
                NetworkCullManager.Instance.ReturnSpecialNetworkGroup(oldCell);
            }
        }
        _privateGroupActive = false;
    }

    public void Activate()
    {
        // A second Activate does not allocate another group.
        if (_privateGroupActive) return;

        _networkViewPrivateGroupId = NetworkCullManager.Instance.AllocateSpecialNetworkGroup();
        _networkView.PrivateGroupId = _networkViewPrivateGroupId;
        _privateGroupActive = true;
        if (_cellCallbacks != null)
        {
            _cellCallbacks.OnBeforeJoinGroup(_networkViewPrivateGroupId);
        }

        // Players are subscribed before the view enters the group; this needs _privateGroupActive
        // already set, because InvalidatePlayerAuth returns early otherwise.
        InvalidatePlayerAuth();
        HNetworkManager.Instance.SetObjectGroup(_networkView, _networkViewPrivateGroupId);

        if (_cellCallbacks != null)
        {
            _cellCallbacks.OnAfterJoinGroup(_networkViewPrivateGroupId);
        }
    

        _privateGroupActive = true;

    }

    public void InvalidatePlayerAuth()
    {
        if (!_privateGroupActive) return;
        var desiredPlayers = DesiredAuthedPlayers;

        //  Add all the wanted players
        foreach (var player in desiredPlayers)
        {
            // A wanted player who is not fully connected is skipped until they are; re-adding an
            // authed player leaves the set unchanged.
            if (!player.FullyConnected()) continue;
            var nplayer = player.ConnectedSession.Player;
            HNetworkManager.Instance.AddPlayerToGroup(nplayer, _networkViewPrivateGroupId);
            _authedPlayers.Add(player);
        }

        _playersToRemove.Clear();

        //Remove all the excess
        foreach (var authedPlayer in _authedPlayers)
        {
            // Players who are no longer connected are only forgotten, with no group removal call.
            if (!authedPlayer.FullyConnected())
            {
                _playersToRemove.Add(authedPlayer);
                continue;
            }

            if (desiredPlayers.Contains(authedPlayer)) continue;
            var nplayer = authedPlayer.ConnectedSession.Player;
            HNetworkManager.Instance.RemovePlayerFromGroup(nplayer, _networkView.GroupId);
            _playersToRemove.Add(authedPlayer);
        }

        // Removed after the loop because a HashSet cannot change while it is being enumerated.
        for (int i = 0; i < _playersToRemove.Count; i++)
        {
            var authed = _playersToRemove[i];
            _authedPlayers.Remove(authed);

        }

        _playersToRemove.Clear();
    }

    public void SetCallbacks(IJoinCellsCallbacks callbacks)
    {
        _cellCallbacks = callbacks;
    }

}
