using System.Collections.Generic;

// Token: 0x020004E7 RID: 1255
public interface IObjectComponentIconEffectProvider
{
	// Token: 0x06001EB7 RID: 7863
	void GetEffects(IItemComponentObject itemComponentObject, List<IIconEffect> buffer);
}
