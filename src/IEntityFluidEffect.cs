/*
 * Models a changing stat value on an EntityStats, set up by Initialise and advanced by Think with
 * a time delta. Continuous rates, impact multipliers, impact offsets and equilibria each take a
 * source key object in both their add and remove calls, and the remove calls return a bool. The
 * value can be read, set, added to, pushed and popped, reset, and synced to the owner over a uLink
 * BitStream.
 */
using uLink;

[SDKScript(Full = true)]
public interface IEntityFluidEffect : IEventPublisher
{
	string FriendlyName { get; }

	void Initialise(EntityStats entityStats);

	void Think(float deltaTime);

	void AddContinuousEffect(object sourceKey, float amountPerSecond);

	bool RemoveContinuousEffect(object sourceKey);

	/// <summary>
	/// min and max default to the lowest and highest finite float values.
	/// </summary>
	void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding = false, bool applyNegative = true, bool applyPosite = true, float min = -3.4028235E+38f, float max = 3.4028235E+38f);

	bool RemoveImpactMultiplier(object sourceKey);

	void AddImpactOffset(object sourceKey, float offsetPerSecond);

	bool RemoveImpactOffset(object sourceKey);

	void AddEqualibrium(object sourceKey, float targetValue, float halfRate);

	bool RemoveEqualibrium(object sourceKey);

	float GetValue(bool recalc = true);

	void PushValue();

	void PopValue();

	void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null);

	void SetVelocity(float absoluteValue);

	float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false);

	float GetVelocity(bool recalc = true);

	float GetTimeToRange(float maxValue, float minValue);

	bool NeedsOwnerUpdate();

	void Reset(bool resetValue);

	float GetPercentFull();

	void WriteToOwnerStream(BitStream stream);

	void ReadFromOwnerStream(BitStream stream);

	float GetDefaultVelocity();

	float GetMaxValue();

	float GetMinValue();

	float GetRollingVelocityAverage();

	bool GetResetOnRespawn();

	EntityFluidEffectKey ResolveTargetType();

	void SuspendTriggers();

	void ResumeTriggers();

	bool IsVelocityStat();

	EntityFluidEffectKey GetEffectKey();
}
