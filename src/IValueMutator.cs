// Token: 0x02000530 RID: 1328
[SDKScript(Full = true, ForceSerializable = true)]
public interface IValueMutator<T>
{
	// Token: 0x06001F7A RID: 8058
	T Calculate(T sourceValue);
}
