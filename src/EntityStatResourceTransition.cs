/// <summary>
/// Turns an item into another item once a stat stays within [MinValue, MaxValue] for RequiredDuration
/// seconds; progress decays by FallOff per second while outside the range.
/// </summary>
[System.Serializable]
public class EntityStatResourceTransition
{
    public EntityFluidEffectKey SourceEffectType;
    public float MinValue;
    public float MaxValue;
    public float RequiredDuration;
    public float FallOff;
    public ItemGeneratorAsset ResultItemGenerator;
    public bool TransitionStack;
    public bool DestroySelf;
}
