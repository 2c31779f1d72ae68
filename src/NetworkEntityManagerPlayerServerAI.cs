/*
 * Advances the entity's tick counter by one on each network update, with no simulation.
 */
using UnityEngine;
using uLink;
using uFrame.IOC;

public class NetworkEntityManagerPlayerServerAI : NetworkEntityManagerBase
{
    public override void NetworkUpdate(double amount)
    {
        Tick();
    }

    public override void Tick()
    {
        EntityTime++;
    }
}
