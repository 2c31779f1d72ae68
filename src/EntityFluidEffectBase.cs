/*
 * Abstract base for a continuously changing stat on an entity, identified by an
 * EntityFluidEffectKey. Subclasses supply the value, the velocity, per-source modifiers, stepping
 * in Think and syncing through the owner stream. This class provides the display name, access to
 * the key and proxy resolution of the key.
 */
using uLink;
using ParadoxNotion.Design;

[AOTClone(TypeOverride = typeof(IEntityFluidEffect), PublicOnly = true, RecursiveClone = true, DoCopy = false)]
[SDKScript(Full = true)]
public abstract class EntityFluidEffectBase
{
    /// <summary>
    /// Returns UNDEFINED when there is no key, the key asset's name when it has no localization
    /// key, and the translation otherwise.
    /// </summary>
    public string FriendlyName
    {
        get
        {
            if (EffectKey == null)
            {
                return "UNDEFINED";
            }
            if (string.IsNullOrEmpty(EffectKey.NameKey))
            {
                return EffectKey.name;
            }
            return LocalizationUtilities.TryTranslation(EffectKey.NameKey);
        }
    }

    public EntityFluidEffectKey EffectKey;

    public abstract void Initialise(EntityStats parent);

    public abstract void Think(float deltaTime);

    /// <summary>
    /// Modifiers are added and later removed by the object passed in as the source key.
    /// </summary>
    public abstract void AddContinuousEffect(object sourceKey, float amountPerSecond);

    public abstract bool RemoveContinuousEffect(object sourceKey);

    /// <summary>
    /// By default the min and max bounds span the full float range.
    /// </summary>
    public abstract void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding, bool applyNegative = true, bool applyPosite = true, float min = float.MinValue, float max = float.MaxValue);

    public abstract bool RemoveImpactMultiplier(object sourceKey);

    public abstract void AddImpactOffset(object sourceKey, float offsetPerSecond);

    public abstract bool RemoveImpactOffset(object sourceKey);

    public abstract void AddEqualibrium(object sourceKey, float targetValue, float halfRate);

    public abstract bool RemoveEqualibrium(object sourceKey);

    public abstract float GetValue(bool recalc = true);

    public abstract void PushValue();

    public abstract void PopValue();

    public abstract void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null);

    public abstract void SetVelocity(float absoluteValue);

    public abstract float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false);

    public abstract float GetVelocity(bool recalc = true);

    public abstract float GetTimeToRange(float maxValue, float minValue);

    public abstract bool NeedsOwnerUpdate();

    public abstract void Reset(bool resetValue);

    public abstract float GetPercentFull();

    public abstract void WriteToOwnerStream(BitStream stream);

    public abstract void ReadFromOwnerStream(BitStream stream);

    public abstract float GetDefaultVelocity();

    public abstract float GetMaxValue();

    public abstract float GetMinValue();

    public abstract float GetRollingVelocityAverage();

    public abstract bool GetResetOnRespawn();

    public abstract EntityFluidEffectKey ResolveTargetType();

    public EntityFluidEffectKey GetEffectKey()
    {
        return EffectKey;
    }

    /// <summary>
    /// Returns null unless a subclass overrides it.
    /// </summary>
    public virtual IEntityFluidEffect Clone()
    {
        return null;
    }

    /// <summary>
    /// Replaces the key with what the runtime database resolves it to. The cast throws if that
    /// result is not an EntityFluidEffectKey.
    /// </summary>
    public void ResolveProxyReferences()
    {
        EffectKey = (EntityFluidEffectKey)Singleton<RuntimeHurtDB>.Instance.ResolveProxy(EffectKey);
    }
}
