/*
 * Gives an AI proxy a plain clock: each NetworkUpdate runs exactly one Tick, advancing EntityTime
 * by one, with no smoothing or target time.
 */
using UnityEngine;

public class NetworkEntityManagerPlayerProxyAI : NetworkEntityManagerBase
{
    protected override void NetworkStart()
    {
        base.NetworkStart();

        if( networkView.owner != uLink.NetworkPlayer.server )
        {
            networkView.owner.SetLocalData( gameObject );
        }
    }

    public override void Tick()
    {
        EntityTime++;
    }

    public override void NetworkUpdate( double amount )
    {
        Tick();
    }
}
