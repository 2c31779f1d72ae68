using UnityEngine;

// Token: 0x020004A3 RID: 1187
public interface IIconSlider
{
	// Token: 0x06001DF3 RID: 7667
	Color GetColor();

	// Token: 0x06001DF4 RID: 7668
	float GetPercentage();
}
