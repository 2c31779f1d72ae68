/*
 * A Crafter whose state updates go only to the owning player, with alerts shown locally on a
 * client or sent to the owner from the server.
 */
using uLink;

public class PlayerCrafter : Crafter
{
    public PlayerCrafter()
    {
    }

    protected override void InvalidateServer()
    {
        BitStreamPooled bufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(98);
        this.SerializeServerToClient(bufferedRPCLease.Stream);
        // Removes the earlier buffered state update before buffering the new one, so only the
        // latest state stays buffered for the owner.
        this.RemoveRPCsByName("UpdateStateClient");
        this.RPCS("UpdateStateClient", RPCMode.Owner, true, bufferedRPCLease, null);
    }

    protected override void BroadcastAlert(string alert)
    {
        if (!Network.isServer)
        {
            Singleton<AlertManager>.Instance.GenericTextClient(alert);
        }
        else
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer(alert, this.networkView.owner);
        }
    }
}
