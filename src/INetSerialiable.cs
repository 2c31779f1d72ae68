using uLink;

// Token: 0x020004E5 RID: 1253
public interface INetSerialiable<TFilterEnum>
{
	// Token: 0x06001EB4 RID: 7860
	void WriteToStream(BitStream stream, TFilterEnum type);

	// Token: 0x06001EB5 RID: 7861
	void ReadFromStream(BitStream stream, TFilterEnum type);
}
