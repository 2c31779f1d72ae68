/// <summary>
/// Plain container for projectile speed and player and creature damage values.
/// </summary>
[SDKScript]
public class CharacterRuntimeAttackSettings {
    public float ProjectileSpeed;
    public float CreatureDamageMultiplier;
    public float PlayerDamageMultiplier;
    public float PlayerDamage;
    public float CreatureDamage;
}
