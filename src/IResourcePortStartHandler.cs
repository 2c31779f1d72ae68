// Token: 0x0200050B RID: 1291
public interface IResourcePortStartHandler
{
	// Token: 0x06001EEA RID: 7914
	LiquidPacket GetLiquidPacket(ResourcePortData portData);

	// Token: 0x06001EEB RID: 7915
	void RemoveLiquidPacket(ResourcePortData portData, LiquidPacket packet);
}
