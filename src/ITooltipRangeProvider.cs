// Token: 0x02000526 RID: 1318
public interface ITooltipRangeProvider
{
	// Token: 0x06001F50 RID: 8016
	float GetRange();
}
