// Token: 0x0200050A RID: 1290
public interface IResourcePortEndHandler
{
	// Token: 0x06001EE9 RID: 7913
	float AcceptLiquid(ResourcePortData portData, LiquidPacket packet);
}
