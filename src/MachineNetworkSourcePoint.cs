/// <summary>
/// Plain record pairing a port end handler with an adjacency direction.
/// </summary>
public class MachineNetworkSourcePoint
{
    public IResourcePortEndHandler Handler;
    public EAdjacentListCodes Direction;
}
