/*
 * Server-side timer for a networked pipe effect that is destroyed once Refresh goes uncalled for
 * TimeToDestroy seconds; clients return 0 without checking.
 */
using System;
using UnityEngine;

[ScriptDoc(ScriptDocAttribute.Type.HIDE_IN_DOCS)]
public class ExposedPipeEffect : SlowUpdater
{
    public ParticleSystem Particles;

    public float TimeToDestroy = 4.0f;
    private float _lastRefresh = 0;

    public void Refresh()
    {
        _lastRefresh = Time.time;
    }

    public override float SlowUpdate(float tickSizes)
    {
        if(!uLink.Network.isServer)
        {
            return 0;
        }

        // Example: refreshed at 10 with TimeToDestroy 4, the effect is destroyed by the first
        // server update after 14.
        if(_lastRefresh + TimeToDestroy < Time.time)
        {
            Destroy();
            return 5;
        }

        return 2;
    }

    public void Destroy()
    {
        Singleton<MachineNetworkManager>.Instance.ExposedPipeExpiring(this);
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }
}
