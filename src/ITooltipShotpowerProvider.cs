// Token: 0x02000527 RID: 1319
public interface ITooltipShotpowerProvider
{
	// Token: 0x06001F51 RID: 8017
	float GetShotPower();
}
