/// <summary>
/// Projectile scatter patterns: None, DistrubtedCircle, and horizontal or vertical fans.
/// </summary>
public enum EProjectileScatterPattern
{
    None = 0,
    DistrubtedCircle = 1,
    HorizontalFan = 2,
    VerticalFan = 3,
}
