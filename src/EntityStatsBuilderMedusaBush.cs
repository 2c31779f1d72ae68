/// <summary>
/// Holds settings for mining health, the mined effect key, armor and a radial damage multiplier.
/// </summary>
public class EntityStatsBuilderMedusaBush : HurtMonoBehavior
{
    public float MineHealth = 400f;

    public EntityFluidEffectKey MinedEffect;

    public float Armor;

    public float RadialDamageMultipler = -0.5f;
}
