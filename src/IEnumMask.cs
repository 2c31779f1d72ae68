// Token: 0x02000473 RID: 1139
public interface IEnumMask
{
	// Token: 0x06001CEC RID: 7404
	object DrawGUI(string label, object obj);
}
