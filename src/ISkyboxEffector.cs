// Token: 0x02000517 RID: 1303
public interface ISkyboxEffector
{
	// Token: 0x06001F28 RID: 7976
	void Process(ISkybox skybox);
}
