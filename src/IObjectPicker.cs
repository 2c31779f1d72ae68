// Token: 0x020004E8 RID: 1256
public interface IObjectPicker
{
	// Token: 0x06001EB8 RID: 7864
	void DrawGUI(object obj, string label);
}
