using System.Collections.Generic;

// Token: 0x020004BE RID: 1214
public interface IItemComponentIconEffectProvider
{
	// Token: 0x06001E43 RID: 7747
	void GetEffects(List<IIconEffect> buffer);
}
