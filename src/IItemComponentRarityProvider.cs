// Token: 0x020004C3 RID: 1219
public interface IItemComponentRarityProvider
{
	// Token: 0x06001E4D RID: 7757
	ERarity GetRarity();
}
