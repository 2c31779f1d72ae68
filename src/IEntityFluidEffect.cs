using uLink;

// Token: 0x02000472 RID: 1138
[SDKScript(Full = true)]
public interface IEntityFluidEffect : IEventPublisher
{
	// Token: 0x17000326 RID: 806
	// (get) Token: 0x06001CC9 RID: 7369
	string FriendlyName { get; }

	// Token: 0x06001CCA RID: 7370
	void Initialise(EntityStats entityStats);

	// Token: 0x06001CCB RID: 7371
	void Think(float deltaTime);

	// Token: 0x06001CCC RID: 7372
	void AddContinuousEffect(object sourceKey, float amountPerSecond);

	// Token: 0x06001CCD RID: 7373
	bool RemoveContinuousEffect(object sourceKey);

	// Token: 0x06001CCE RID: 7374
	void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding = false, bool applyNegative = true, bool applyPosite = true, float min = -3.4028235E+38f, float max = 3.4028235E+38f);

	// Token: 0x06001CCF RID: 7375
	bool RemoveImpactMultiplier(object sourceKey);

	// Token: 0x06001CD0 RID: 7376
	void AddImpactOffset(object sourceKey, float offsetPerSecond);

	// Token: 0x06001CD1 RID: 7377
	bool RemoveImpactOffset(object sourceKey);

	// Token: 0x06001CD2 RID: 7378
	void AddEqualibrium(object sourceKey, float targetValue, float halfRate);

	// Token: 0x06001CD3 RID: 7379
	bool RemoveEqualibrium(object sourceKey);

	// Token: 0x06001CD4 RID: 7380
	float GetValue(bool recalc = true);

	// Token: 0x06001CD5 RID: 7381
	void PushValue();

	// Token: 0x06001CD6 RID: 7382
	void PopValue();

	// Token: 0x06001CD7 RID: 7383
	void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null);

	// Token: 0x06001CD8 RID: 7384
	void SetVelocity(float absoluteValue);

	// Token: 0x06001CD9 RID: 7385
	float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false);

	// Token: 0x06001CDA RID: 7386
	float GetVelocity(bool recalc = true);

	// Token: 0x06001CDB RID: 7387
	float GetTimeToRange(float maxValue, float minValue);

	// Token: 0x06001CDC RID: 7388
	bool NeedsOwnerUpdate();

	// Token: 0x06001CDD RID: 7389
	void Reset(bool resetValue);

	// Token: 0x06001CDE RID: 7390
	float GetPercentFull();

	// Token: 0x06001CDF RID: 7391
	void WriteToOwnerStream(BitStream stream);

	// Token: 0x06001CE0 RID: 7392
	void ReadFromOwnerStream(BitStream stream);

	// Token: 0x06001CE1 RID: 7393
	float GetDefaultVelocity();

	// Token: 0x06001CE2 RID: 7394
	float GetMaxValue();

	// Token: 0x06001CE3 RID: 7395
	float GetMinValue();

	// Token: 0x06001CE4 RID: 7396
	float GetRollingVelocityAverage();

	// Token: 0x06001CE5 RID: 7397
	bool GetResetOnRespawn();

	// Token: 0x06001CE6 RID: 7398
	EntityFluidEffectKey ResolveTargetType();

	// Token: 0x06001CE7 RID: 7399
	void SuspendTriggers();

	// Token: 0x06001CE8 RID: 7400
	void ResumeTriggers();

	// Token: 0x06001CE9 RID: 7401
	bool IsVelocityStat();

	// Token: 0x06001CEA RID: 7402
	EntityFluidEffectKey GetEffectKey();
}
