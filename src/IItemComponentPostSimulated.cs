// Token: 0x020004C1 RID: 1217
public interface IItemComponentPostSimulated
{
	// Token: 0x06001E49 RID: 7753
	void PostSimulateEquip(float delta, ref InputControls input, EquipSession session);
}
