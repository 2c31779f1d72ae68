/*
 * Stress-tests RPC sending. While ShouldSendB is set, each tick (TicksPerSecond per second) sends
 * RPCCount RPCs of DataSize bytes. A client sends them to the server, and the server sends them to
 * everyone else. TestData receives them and ignores the payload.
 */
using UnityEngine;
using uLink;

[SDKScriptAttribute]
public class NetworkAllocationTester : HurtMonoBehavior
{
    private byte[] _data;

    public bool SendReliable;

    public bool ShouldSendB;

    private float _lastTick;

    private int RPCCount = 100;

    private int DataSize = 50;

    public float TicksPerSecond = 20f;

    public NetworkAllocationTester()
	{
	}

    public void Update()
    {
        if (_data == null || _data.Length != DataSize)
        {
            _data = new byte[DataSize];
        }
        if (!ShouldSendB)
        {
            return;
        }
        float now = UnityEngine.Time.realtimeSinceStartup;
        // At 20 ticks a second, sends happen at least 0.05 s apart. A TicksPerSecond of 0 makes
        // the interval infinite, so nothing is sent.
        if (_lastTick + 1f / TicksPerSecond > now)
        {
            return;
        }
        _lastTick = now;
        for (int i = 0; i < RPCCount; i++)
        {
            BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            lease.Stream.WriteBytes(_data);
            RPCS("TestData", uLink.Network.isServer ? uLink.RPCMode.Others : uLink.RPCMode.Server, SendReliable, lease, default(uLink.NetworkPlayer?));
        }
    }

    [RPC]
    public void TestData(uLink.BitStream stream)
    {
    }

}
