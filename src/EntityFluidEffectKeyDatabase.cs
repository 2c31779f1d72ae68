/*
 * A data asset listing the fluid effect keys and binary effects that the game looks up by role,
 * such as health, damage, temperature and oxygen. The static Instance reads it from the runtime
 * asset manager's reference list and returns null when that list is not available.
 */
using JetBrains.Annotations;
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(menuName = "Assets/EntityStats/Effect Key Database")]
[HurtDBPublish]
public class EntityFluidEffectKeyDatabase : HurtDataBaseScriptableObject
{
    /// <summary>
    /// Each field refers to a key asset, and an unassigned field is null.
    /// </summary>
    public EntityFluidEffectKey Damage;

    public EntityFluidEffectKey DamageExplosive;

    public EntityFluidEffectKey DamageFalling;

    public EntityFluidEffectKey ExternalTemperature;

    public EntityFluidEffectKey Health;

    public EntityFluidEffectKey NormalizedHealth;

    public EntityFluidEffectKey InternalTemperature;

    public EntityFluidEffectKey Pace;

    public EntityFluidEffectKey RespawnTime;

    public EntityFluidEffectKey Speed;

    public EntityFluidEffectKey StorageCapacity;

    public EntityFluidEffectKey TimeAlive;

    public EntityFluidEffectKey Weight;

    public EntityFluidEffectKey Intimidation;

    public EntityFluidEffectKey Bravery;

    public EntityFluidEffectKey CreatureToPlayerDamage;

    public EntityFluidEffectKey PlayerToCreatureDamageScaled;

    public EntityFluidEffectKey Armor;

    public EntityFluidEffectKey PlayerLevel;

    public EntityFluidEffectKey CreatureLevel;

    public EntityFluidEffectKey Toxin;

    public EntityFluidEffectKey MachineDisassembly;

    public EntityFluidEffectKey VehicleDisassembly;

    public EntityFluidEffectKey ResetTimer;

    public EntityFluidEffectKey DamageExplosiveStructure;

    public EntityFluidEffectKey MaximumPlayerTemperature;

    public EntityFluidEffectKey MinimumPlayerTemperature;

    public EntityFluidEffectKey TemperatureDelta;

    public EntityFluidEffectKey RunningAccuracyStat;

    public EntityFluidEffectKey HipfireAccuracyStat;

    public EntityFluidEffectKey RunningInaccuracy;

    public EntityFluidEffectKey HipfireInaccuracy;

    public EntityFluidEffectKey PVPPoints;

    public EntityFluidEffectKey Oxygen;

    public EntityFluidEffectKey MinePower;

    public EntityFluidEffectKey WaterTemperature;
    
    public EntityFluidEffectKey WaterLevel;

    public EntityBinaryEffect PovertyJuiceBinaryEffect;

    public EntityBinaryEffect NoBuildBinaryEffect;
    
    public EntityBinaryEffect WetBinaryEffect;
    
    [CanBeNull]
    public static EntityFluidEffectKeyDatabase Instance
    {
        get
        {
            // Instance is looked up on every access rather than cached, so it follows whichever
            // list the asset manager currently holds.
            HackyScriptReferencesList refList = Singleton<RuntimeAssetManager>.Instance.RefList;
            if (refList == null)
            {
                return null;
            }
            return refList.EntityEffectDatabase;
        }
    }
}
