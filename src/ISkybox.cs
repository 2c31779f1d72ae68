using UnityEngine;

// Token: 0x02000516 RID: 1302
public interface ISkybox
{
	// Token: 0x1700042B RID: 1067
	// (get) Token: 0x06001F1F RID: 7967
	Vector2 FogDistance { get; }

	// Token: 0x1700042C RID: 1068
	// (get) Token: 0x06001F20 RID: 7968
	// (set) Token: 0x06001F21 RID: 7969
	int StackCount { get; set; }

	// Token: 0x06001F22 RID: 7970
	void SetTime(float t);

	// Token: 0x06001F23 RID: 7971
	void ClearStack();

	// Token: 0x06001F24 RID: 7972
	void Stack(ISkyboxSettings settings, float weight);

	// Token: 0x06001F25 RID: 7973
	void AddModifier(ISkyboxModifier modifier, float weight);

	// Token: 0x06001F26 RID: 7974
	void FinaliseForFrame();

	// Token: 0x06001F27 RID: 7975
	void ForceUpdate();
}
