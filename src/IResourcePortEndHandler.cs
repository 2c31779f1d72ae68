/// <summary>
/// Receiving end of a resource port that accepts a liquid packet and returns a float.
/// </summary>
public interface IResourcePortEndHandler
{
	float AcceptLiquid(ResourcePortData portData, LiquidPacket packet);
}
