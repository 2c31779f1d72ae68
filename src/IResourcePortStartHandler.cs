/// <summary>
/// Sending end of a resource port that offers and removes liquid packets.
/// </summary>
public interface IResourcePortStartHandler
{
	LiquidPacket GetLiquidPacket(ResourcePortData portData);

	void RemoveLiquidPacket(ResourcePortData portData, LiquidPacket packet);
}
