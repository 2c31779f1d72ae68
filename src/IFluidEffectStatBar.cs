using UnityEngine;

// Token: 0x02000493 RID: 1171
[SDKScript]
public interface IFluidEffectStatBar
{
	// Token: 0x06001D91 RID: 7569
	string GetDisplayName();

	// Token: 0x06001D92 RID: 7570
	float GetValue(bool recalc = true);

	// Token: 0x06001D93 RID: 7571
	float GetVelocity(bool recalc = true);

	// Token: 0x06001D94 RID: 7572
	float GetTimeToRange(float maxValue, float minValue);

	// Token: 0x06001D95 RID: 7573
	float GetMaxDanger();

	// Token: 0x06001D96 RID: 7574
	float GetMinDanger();

	// Token: 0x06001D97 RID: 7575
	float GetMaxValue();

	// Token: 0x06001D98 RID: 7576
	float GetMinValue();

	// Token: 0x06001D99 RID: 7577
	Sprite GetIcon();

	// Token: 0x06001D9A RID: 7578
	float GetRollingVelocityAverage();

	// Token: 0x06001D9B RID: 7579
	Color GetColor();

	// Token: 0x06001D9C RID: 7580
	bool DoesDisplayStatBar();
}
