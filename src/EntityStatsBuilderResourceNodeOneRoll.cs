/// <summary>
/// Holds settings for mining health, armor, the mined effect key, a radial damage flag and a reset
/// timer.
/// </summary>
public class EntityStatsBuilderResourceNodeOneRoll : HurtMonoBehavior
{
    public float MineHealth = 400f;

    public float Armor = 0f;

    public EntityFluidEffectKey MinedEffect;

    public bool TakesRadialDamage = true;

    public float ResetTimer = 10f;
}
