/*
 * Server side of a usable device: it tracks which players are touching it and which are using it,
 * and raises events as those sets change. Touch start and end arrive as direct calls, while use
 * start and end arrive as RPCs whose player is resolved from the message sender. StartUse normally
 * admits only players in the touching set, and EndTouch also ends any use in progress.
 * SyncDisplayData pushes DisplayData to other peers as a buffered RPC that the client class reads
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using uLink;
using UnityEngine;
using UnityEngine.Events;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

[SDKScript]
public class BaseUsableDevice : RefTrackedBehavior<BaseUsableDevice>, IUsable
{
    [System.NonSerialized]
    public InteractionDisplayData DisplayData;

    protected HashSet<WorldItemInteractServer> _currentlyTouching;
    /// <summary>
    /// Players currently using the device; StartUse's distance fallback and TriggerUse can add
    /// players here without the touch check.
    /// </summary>
    protected HashSet<WorldItemInteractServer> _currentlyUsing;

    public UnityAction<WorldItemInteractServer> OnStartTouch;
    public UnityAction<WorldItemInteractServer> OnEndTouch;
    public UnityAction<WorldItemInteractServer> OnBeginUseEvent;
    public UnityAction<WorldItemInteractServer> OnEndUseEvent;

    public bool IsHoldToUse;
    public bool ExclusiveUse;
    /// <summary>
    /// Radius under which StartUse admits a player who fails the touch or exclusivity check; zero
    /// or below, as the default -1, turns it off.
    /// </summary>
    public float MinDistanceDontDeny = -1f;


    public BaseUsableDevice()
    {
        DisplayData = new InteractionDisplayData();
        _currentlyTouching = new HashSet<WorldItemInteractServer>();
        _currentlyUsing = new HashSet<WorldItemInteractServer>();
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Emptying both sets means a freshly instantiated copy starts with no touching or using
        // players.
        _currentlyTouching.Clear();
        _currentlyUsing.Clear();
    }

    public void StartTouch(WorldItemInteractServer usedBy)
    {
        _currentlyTouching.Add(usedBy);
        if (OnStartTouch != null)
        {
            OnStartTouch(usedBy);
        }
    }

    public void EndTouch(WorldItemInteractServer usedBy)
    {
        // Use ends first, so OnEndUse and then OnEndTouch both run while the player is still in
        // the touching set; the touch is dropped last.
        if (_currentlyUsing.Contains(usedBy))
        {
            _currentlyUsing.Remove(usedBy);
            OnEndUse(usedBy);
        }

        if (OnEndTouch != null)
        {
            OnEndTouch(usedBy);
        }

        _currentlyTouching.Remove(usedBy);
    }

    public bool IsAllowed(WorldItemInteractServer player)
    {
        return _currentlyTouching.Contains(player);
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public bool HoldToUse()
    {
        return IsHoldToUse;
    }

    public IEnumerator<WorldItemInteractServer> GetCurrentlyUsingEnumerator()
    {
        return _currentlyUsing.GetEnumerator();
    }

    public void SyncDisplayData(bool isLight = true)
    {
        // The leased stream goes back to the pool below only when the send left no reference on
        // it.
        var stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(5676);
        DisplayData.WriteInteractionData(stream.Stream, isLight);

        // The earlier buffered call of the same name is removed first, so a late joiner gets only
        // the latest display data rather than every past update.
        RemoveRPCsByName(isLight ? "SyncDD" : "SyncDF");
        // The light form carries only verb and blocked reason, and the RPC name tells the client
        // which form to read.
        RPCS(isLight ? "SyncDD" : "SyncDF", RPCMode.OthersBuffered, true, stream);

        if (!stream.HasReference())
        {
            Singleton<HNetworkManager>.Instance.BitStreamPool.Release(stream);
        }
    }

    [RPC]
    public void StartUse(bool needsBlastCast, NetworkMessageInfo info)
    {
        // The player comes from the message sender, not from an argument.
        var requestingUser = GameManagerUtilities.GetPlayerEntity(info.sender).GetComponent<WorldItemInteractServer>();
        if (requestingUser == null)
        {
            return;
        }

        if (needsBlastCast)
        {
            requestingUser.BlastCastServer(false);
        }

        // Exclusive devices are busy while anyone is using them, including the requester if
        // already in the set.
        var isBusyExclusive = ExclusiveUse && _currentlyUsing.Count > 0;
        if (IsAllowed(requestingUser) && !isBusyExclusive)
        {
            // A repeat request from a player already using leaves the set unchanged but still
            // calls OnBeginUse again.
            _currentlyUsing.Add(requestingUser);
            OnBeginUse(requestingUser);
        }
        else if (MinDistanceDontDeny > 0 && Vector3.SqrMagnitude(requestingUser.transform.position - this.transform.position) < MinDistanceDontDeny * MinDistanceDontDeny)
        {
            // HACK: If too close, we need to allow, even if they are not touching it.
            _currentlyUsing.Add(requestingUser);
            // Reached when squared distance is under the squared limit, avoiding a square root:
            // with 2 the limit is 4, so a player 1.5 away (2.25) is admitted even if not touching
            // or the exclusive device is busy.
            OnBeginUse(requestingUser);
        }
        else
        {
            // The busy message is chosen only when exclusivity caused the denial; any other
            // failure is reported as a missing touch.
            Singleton<AlertManager>.Instance.GenericTextNotificationServer(!isBusyExclusive ? "Alerts/No Touch on Server" : "Alerts/Somebody Already Using", info.sender);
            // A deny RPC goes to the requester's owner only when no blast cast was requested.
            if (!needsBlastCast)
            {
                Debug.LogFormat("Sending deny from outside blastcast to {0}", GetNetworkView().viewID);
                requestingUser.RPC("BreakTouchRPC", requestingUser.networkView.Owner, GetNetworkView().ViewID);
            }
        }
    }

    [RPC]
    public void EndUse(NetworkMessageInfo info)
    {
        var player = GameManagerUtilities.GetPlayerEntity(info.sender).GetComponent<WorldItemInteractServer>();

        if (player != null)
        {
            // OnEndUse fires only when the player was really using, so a duplicate end request
            // does nothing.
            var removed = _currentlyUsing.Remove(player);
            if (removed)
            {
                OnEndUse(player);
            }
        }
    }

    public virtual void OnBeginUse(WorldItemInteractServer player)
    {
        if (OnBeginUseEvent != null)
        {
            OnBeginUseEvent(player);
        }
    }

    public virtual void OnEndUse(WorldItemInteractServer player)
    {
        if (OnEndUseEvent != null)
        {
            OnEndUseEvent(player);
        }
    }

    public HashSet<WorldItemInteractServer> GetCurrentlyInteracting()
    {
        // This is the live set, so a caller that changes it changes the device's touch state.
        return _currentlyTouching;
    }

    public WorldItemInteractServer GetCurrentUser()
    {
        // With several users this is whichever the set enumerates first; null when nobody is
        // using.
        return _currentlyUsing.FirstOrDefault();
    }

    public HNetworkView GetNetworkView()
    {
        return networkView;
    }

    public string GetName()
    {
        return name;
    }

    [ContextMenu("Simulate Use")]
    public void TriggerUse()
    {
        // Editor helper that puts any interact component found in the scene into both sets,
        // skipping StartUse's checks.
        var player = FindObjectOfType<WorldItemInteractServer>();
        if (player == null)
        {
            Debug.Log("Can't simualte with no players");
            return;
        }

        _currentlyTouching.Add(player);
        _currentlyUsing.Add(player);
        OnBeginUse(player);
    }

    [ContextMenu("Dump touches")]
    public void DumpTouches()
    {
        if (_currentlyTouching.Count == 0)
        {
            Debug.Log("0 touches!");
            return;
        }

        var message = string.Format("{0} touches:", _currentlyTouching.Count);
        using (var enumerator = _currentlyTouching.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                message += string.Format("\n{0}:{1}", enumerator.Current.OwnerIdentity.Name, enumerator.Current.OwnerIdentity.SteamId.m_SteamID);
            }
        }

        Debug.Log(message);
    }
}
