// Token: 0x020004CE RID: 1230
[SDKScript]
public interface IItemMutator
{
	// Token: 0x06001E67 RID: 7783
	void Apply(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random);

	// Token: 0x06001E68 RID: 7784
	string GetDescriptionText();
}
