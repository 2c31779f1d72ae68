/*
 * Plain record pairing a port end handler with a direction and port data.
 */
using UnityEngine;

public class MachineNetworkEndPoint
{
    public IResourcePortEndHandler Handler;
    public EAdjacentListCodes Direction;
    public ResourcePortData PortData;
}
