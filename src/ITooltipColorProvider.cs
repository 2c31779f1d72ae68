using UnityEngine;

// Token: 0x02000525 RID: 1317
public interface ITooltipColorProvider
{
	// Token: 0x06001F4F RID: 8015
	Color GetColor();
}
