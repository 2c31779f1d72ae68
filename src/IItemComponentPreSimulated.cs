// Token: 0x020004C2 RID: 1218
public interface IItemComponentPreSimulated
{
	// Token: 0x06001E4B RID: 7755
	void PreSimulateEquip(float delta, ref InputControls input, EquipSession session);
}
