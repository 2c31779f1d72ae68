/// <summary>
/// Sends player sound RPCs from the server. FX goes to every other peer, while PS and PF go only to
/// the view's owner and are skipped when this peer owns the view. Each enum is sent as one byte.
/// </summary>
public class PlayerAudioManagerServer : HurtMonoBehavior
{
    public void FXEventServer(EPlayerEffectEvent code)
    {
        base.RPC("FX", uLink.RPCMode.Others, new object[] { (byte) code });
    }

    public void PlayGunshotServer(ESoundGroupType type)
    {
        if (!base.networkView.isMine)
        {
            base.RPC("PS", base.networkView.owner, new object[] { (byte) type });
        }
    }

    public void PlaySoundServerFootstepSource(ESoundGroupType type)
    {
        if (!base.networkView.isMine)
        {
            base.RPC("PF", base.networkView.owner, new object[] { (byte)type });
        }
    }
}
