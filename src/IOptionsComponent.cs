using System.Reflection;

// Token: 0x020004ED RID: 1261
public interface IOptionsComponent
{
	// Token: 0x06001EBD RID: 7869
	void GetValueFromConfig();

	// Token: 0x06001EBE RID: 7870
	void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute);
}
