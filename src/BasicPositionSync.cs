using UnityEngine;
using uLink;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
[SDKScript]
public class BasicPositionSync : HurtMonoBehavior
{
    /// <summary>
    /// When true, the last sync is kept in the buffer so players joining later receive the current
    /// transform.
    /// </summary>
    public bool UseBufferedRPC = false;

    private Vector3 _lastSyncPos;
    private Vector3 _lastSyncScale;
    private Quaternion _lastSyncRot;

    /// <summary>
    /// FixedUpdate sends the transform from the server; clients ignore it
    /// </summary>
    public void FixedUpdate
        ()
    {
        // This is silly, but it lets us not need to do all the casting stuff from ulink
        if (!uLink.Network.isServer)
        {
            return;
        }

        float diffSq = (transform.position - _lastSyncPos).sqrMagnitude;
        float angle = Quaternion.Angle(_lastSyncRot, transform.rotation);
        float scaleDiff = (transform.localScale - _lastSyncScale).sqrMagnitude;

        // Skips sending when position moved less than 0.1 units (squared 0.01), rotation less than
        // 0.1 degrees, and scale changed less than 0.1 (squared).
        if (diffSq < .01f && angle < .1f && scaleDiff < .01f)
        {
            return;
        }

        if (UseBufferedRPC)
        {
            // Drops the earlier buffered call first so the buffer holds only the latest transform
            // rather than a growing history.
            RemoveRPCsByName("SyncPos");
        }

        var mode = !UseBufferedRPC ? RPCMode.Others : RPCMode.Server | RPCMode.OthersBuffered;
        this.RPC("SyncPos", mode, transform.position, transform.rotation, transform.localScale);
        // Updated only after a send, so small changes add up until they pass the thresholds.
        _lastSyncPos = transform.position;
        _lastSyncRot = transform.rotation;
        _lastSyncScale = transform.localScale;
    }

    [RPC]
    public void SyncPos(Vector3 position, Quaternion rot, Vector3 localScale, NetworkMessageInfo info)
    {
        // Ignore requests that didnt originate from the server
        if (!info.sender.isServer)
        {
            return;
        }

        transform.position = position;
        transform.rotation = rot;
        transform.localScale = localScale;
    }
}
