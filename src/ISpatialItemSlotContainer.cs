// Token: 0x0200051C RID: 1308
public interface ISpatialItemSlotContainer
{
	// Token: 0x06001F35 RID: 7989
	BaseSlot GetSlot(Coord slot);
}
