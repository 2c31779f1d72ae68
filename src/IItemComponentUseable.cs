// Token: 0x020004C5 RID: 1221
public interface IItemComponentUseable
{
	// Token: 0x06001E52 RID: 7762
	void Use(EquipEventData data);
}
