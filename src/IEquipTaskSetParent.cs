// Token: 0x02000479 RID: 1145
public interface IEquipTaskSetParent
{
	// Token: 0x06001D03 RID: 7427
	void SetState(EquipTickedState state);
}
