/*
 * Spawn parameters for a network object. The constructor's int argument is unused; calling it
 * gives these defaults instead of default(InstanceInitialData), whose rotation would be all zeros
 * rather than identity.
 */
using uLink;
using UnityEngine;

public struct InstanceInitialData
{
    public NetworkPlayer Owner;
    public Vector3 InitialPosition;
    public Quaternion InitialRotation;
    public int InitialData;
    public ushort InitialDataPlus;
    public HNetworkViewID ViewID;
    public PooledNetworkObjectConfig SourceConfig;

    public InstanceInitialData(int unused)
    {
        Owner = NetworkPlayer.server;
        InitialPosition = Vector3.zero;
        InitialRotation = Quaternion.identity;
        InitialData = 0;
        InitialDataPlus = 0;
        ViewID = HNetworkViewID.unassigned;
        SourceConfig = null;
    }
}
