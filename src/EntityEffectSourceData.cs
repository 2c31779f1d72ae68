/*
 * Describes where an effect came from: the source object, an optional hit location with its normal
 * and velocity, the hitbox, a value and a localization key naming the source. Shared static
 * instances cover common sources that have no location.
 */
using UnityEngine;

[SDKScript]
public class EntityEffectSourceData
{
    public string SourceDescriptionKey;

    public GameObject EntitySource;

    public bool HasLocation;

    public Vector3 Location;

    public Vector3 Normal;

    public Vector3 Velocity = Vector3.zero;

    public EntityFluidEffectKey LastEffectSource;

    public EHitboxItem Hitbox;

    public float Value;

    public bool ForceAutoCollect;
    
    /// <summary>
    /// Each of these presets is a single shared object with public fields, so changing a field on
    /// one changes it for every user.
    /// </summary>
    public static readonly EntityEffectSourceData None = new EntityEffectSourceData() 
    { 
        HasLocation = false
    };

    /// <summary>
    /// Unlike None, these presets set an upward normal and a description key.
    /// </summary>
    public static readonly EntityEffectSourceData FallDamage = new EntityEffectSourceData()
    {
        HasLocation = false,
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Fall Damage"
    };

    public static readonly EntityEffectSourceData StatRelated = new EntityEffectSourceData()
    {
        HasLocation = false,
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Damage Over Time"
    };

    public static readonly EntityEffectSourceData VehicleDamage = new EntityEffectSourceData()
    {
        HasLocation = false,
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact"
    };

    public static readonly EntityEffectSourceData InsideRock = new EntityEffectSourceData()
    {            
        HasLocation = false,
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Inside Rock"
        
    };
}
