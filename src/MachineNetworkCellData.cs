/*
 * Serializable per-cell data: link type, six adjacency flags, and a cost defaulting to 1.
 */
using System;

[Serializable]
public class MachineNetworkCellData
{
    public EResourceLinkType LinkType;
    public bool[] AdjacentConnections = new bool[6];
    public float Cost = 1;
}
