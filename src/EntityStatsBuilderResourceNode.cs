/// <summary>
/// Holds the mining health and the mined effect key for a resource node.
/// </summary>
public class EntityStatsBuilderResourceNode : HurtMonoBehavior
{
    public float MineHealth = 400f;

    public EntityFluidEffectKey MinedEffect;
}
